// Stand-in for the sign-in service's component (GameCenter): there is no sign-in here;
// UILoading only holds one.
using UnityEngine;

public class GameCenter : MonoBehaviour
{
}
