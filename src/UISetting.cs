/*
 * Settings overlay that pauses the game. Show syncs the two on/off sliders from VibrationFacade
 * and GameplaySound, hides the no-ads marker and sets timeScale to 0. The animator runs on
 * unscaled time so it still plays while paused, and Hide restores timeScale to 1 only after the
 * hide animation and a short real-time delay. ShowCredit hides this panel, runs the credit panel,
 * then shows this panel again.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class UISetting : MonoBehaviour
{
    public Animator anim;
    public UICredit ui_credit;
    public GameObject marker_button_purchase_noads;
    public UIInAppPurchase ui_iap;
    private IAPFacade iap_facade;
    public Slider slider_vibrate;
    public Slider slider_sound;

    public System.Action hook_show = () => { };
    public System.Action hook_hide = () => { };

    void Awake()
    {
        anim.updateMode = AnimatorUpdateMode.UnscaledTime;
        anim.Play("Clear", 0, 0f);

        iap_facade = FindObjectOfType<IAPFacade>();
        if (iap_facade != null)
        {
            // Hooked only when an IAPFacade is in the scene; the end of a purchase or restore
            // hides the marker.
            iap_facade.hook_purchase_end += CheckPurchaseButtonEnabled;
            iap_facade.hook_restore_end += CheckPurchaseButtonEnabled;
        }
        slider_vibrate.onValueChanged.AddListener(VibrateChanged);
        slider_sound.onValueChanged.AddListener(SoundChanged);
    }

    private void CheckPurchaseButtonEnabled()
    {
        marker_button_purchase_noads.gameObject.SetActive(false);
    }

    public void Show()
    {
        hook_show.Invoke();
        slider_vibrate.value = VibrationFacade.Enabled ? 1 : 0;
        slider_sound.value = GameplaySound.Enabled ? 1 : 0;
        CheckPurchaseButtonEnabled();
        Time.timeScale = 0f;
        anim.Play("Show", 0, 0f);
    }

    /// <summary>
    /// Sliders act as switches: any value above 0 means enabled.
    /// </summary>
    private void VibrateChanged(float value)
    {
        VibrationFacade.Enabled = value > 0;
    }

    private void SoundChanged(float value)
    {
        GameplaySound.Enabled = value > 0;
    }

    public void Hide()
    {
        StartCoroutine(CoHide());
    }

    IEnumerator CoHide()
    {
        hook_hide.Invoke();
        anim.Play("Hide", 0, 0f);
        // One frame lets the animator enter Hide, so the loop below reads that state's time and
        // not the previous state's.
        yield return true;
        while (anim.GetCurrentAnimatorStateInfo(0).normalizedTime < 1.0f)
        {
            yield return true;
        }
        // Uses a real-time wait because WaitForSeconds would never finish at timeScale 0.
        yield return new WaitForSecondsRealtime(0.15f);
        Time.timeScale = 1f;
    }

    public void ShowCredit()
    {
        StartCoroutine(CoShowCredit());
    }

    IEnumerator CoShowCredit()
    {
        anim.Play("Hide", 0, 0f);
        while (anim.GetCurrentAnimatorStateInfo(0).normalizedTime < 1.0f)
        {
            yield return true;
        }
        yield return ui_credit.CoShow();
        anim.Play("Show", 0, 0f);
        while (anim.GetCurrentAnimatorStateInfo(0).normalizedTime < 1.0f)
        {
            yield return true;
        }
    }

    public void PurchaseNoAds()
    {
        Debug.Log("PURCHASE");
        ui_iap.PurchaseNoAds();
    }

    public void RestoreNoAds()
    {
        Debug.Log("RESTORE");
        ui_iap.RestoreNoAds();
    }
}
