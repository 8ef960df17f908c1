/*
 * CoShow activates the animator's object, yields once per frame until FuncClose sets closed, then
 * deactivates it; Start hides it at first.
 */
using System.Collections;
using UnityEngine;

public class UICredit : MonoBehaviour
{
    public Animator anim;
    bool closed;

    void Start()
    {
        anim.gameObject.SetActive(false);
    }

    public IEnumerator CoShow()
    {
        anim.gameObject.SetActive(true);
        closed = false;
        while(!closed)
        {
            yield return true;
        }
        anim.gameObject.SetActive(false);
    }

    public void FuncClose()
    {
        closed = true;
    }
}
