/*
 * Start prompt placed near the character. It repositions and replays its show animation on every
 * restart, and plays the fracture animation on its character symbols when movement starts. Show
 * clears hidden_by_default before activating, so if Awake first runs on that activation, it does
 * not hide the prompt again.
 */
using UnityEngine;

public class WidgetTapHoldToStart : MonoBehaviour
{
    public GameplayMCState state;
    public Animator anim;
    public Animator[] character_anims;

    private void Awake()
    {
        if(hidden_by_default)
        {
            gameObject.SetActive(false);
        }
        Debug.Log(state);
        state.hook_restart += ShowReset;
        state.hook_mc_start_moving += Hide;
    }

    public void Show()
    {
        hidden_by_default = false;
        gameObject.SetActive(true);
        ShowReset();
    }

    void ShowReset()
    {
        var pos = state.GetMCLevelPos(23f);
        pos += new Vector3(-3.5f, 0f, 0f);
        transform.position = pos;
        anim.Play("Show", 0, 0f);
        foreach (var i in character_anims)
        {
            i.Play("symbol_jump", 0, 0f);
        }
    }

    void Hide()
    {
        foreach (var i in character_anims)
        {
            i.Play("symbol_fracture", 0, 0f);
        }
    }

    private bool hidden_by_default = true;
}
