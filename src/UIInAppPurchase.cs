/*
 * Asks the scene's IAPFacade to buy or restore the no-ads product; a successful answer marks the
 * user premium and saves UserData, while a failed one changes nothing.
 */
using UnityEngine;

public class UIInAppPurchase : MonoBehaviour
{
    public string product_no_ads = "no_ads";

    public void PurchaseNoAds()
    {
        FindObjectOfType<IAPFacade>().Purchase(product_no_ads, OnNoAdsAnswered);
    }

    public void RestoreNoAds()
    {
        FindObjectOfType<IAPFacade>().Restore(OnNoAdsAnswered);
    }

    void OnNoAdsAnswered(bool success)
    {
        if (!success)
            return;
        UserData.Instance.isVersionPremium = true;
        UserData.Instance.Save();
    }
}
