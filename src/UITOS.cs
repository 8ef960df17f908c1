/*
 * Shows the terms panel for UILoading: CoShow activates it and yields each frame until FuncAccept
 * is called, then triggers the panel's hide animation.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class UITOS : MonoBehaviour
{
    public Animator anim;
    bool accepted;
    
    void Start()
    {
        anim.gameObject.SetActive(false);
    }

    public IEnumerator CoShow()
    {
        anim.gameObject.SetActive(true);
        accepted = false;
        while(!accepted)
        {
            yield return true;
        }
        anim.SetTrigger("hide");
    }

    public void FuncAccept()
    {
        accepted = true;
    }
}
