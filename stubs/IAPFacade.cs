// Stand-in for the store's billing (IAPFacade): there is no store here, so every purchase and
// restore answers unpaid. Only a test's own call to AnswerPaidForTest makes it pay.
using UnityEngine;

public class IAPFacade : MonoBehaviour
{
    public System.Action hook_purchase_end;
    public System.Action hook_restore_end;

    private bool answers_paid;

    public void AnswerPaidForTest()
    {
        answers_paid = true;
    }

    public void Purchase(string product_id, System.Action<bool> on_end)
    {
        Debug.Log("IAP: purchase " + product_id + (answers_paid ? " paid" : " not paid"));
        on_end(answers_paid);
        if (hook_purchase_end != null) hook_purchase_end();
    }

    public void Restore(System.Action<bool> on_end)
    {
        Debug.Log("IAP: restore" + (answers_paid ? " restored" : " found nothing"));
        on_end(answers_paid);
        if (hook_restore_end != null) hook_restore_end();
    }
}
