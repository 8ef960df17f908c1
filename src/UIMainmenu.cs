/*
 * Shows the main menu on start and on every restart, and hides it once the character starts
 * moving; each show also refreshes every upgrade row. UIOfflineEarning reads IsShowing to decide
 * when offline earnings may appear.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIMainmenu : MonoBehaviour
{
    public GameplayMCState state;
    public Animator anim;

    private const string anim_clear = "Clear";
    private const string anim_show = "Show";
    private const string anim_hide = "Hide";

    public UIMainmenuUpgrade[] upgrades;

    public bool IsShowing { get; private set; }

    void Start()
    {
        state.hook_restart += ShowInterface;
        state.hook_mc_start_moving += HideInterface;
        ShowInterface();
    }

    void ShowInterface()
    {
        IsShowing = true;
        anim.Play(anim_show, 0, 0f);
        SyncUpgradeData();
    }

    void HideInterface()
    {
        IsShowing = false;
        anim.Play(anim_hide, 0, 0f);
    }

    public void SyncUpgradeData()
    {
        foreach (var i in upgrades)
        {
            i.SyncData();
        }
    }
}
