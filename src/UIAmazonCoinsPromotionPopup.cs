/*
 * The OK button opens the coin store and then closes this popup.
 */
using UnityEngine;

public class UIAmazonCoinsPromotionPopup : MonoBehaviour {

    public void OnOkButtonClicked() {
        ZEventSystem.Raise(new ShowCoinStoreEvent(false));
		ZEventSystem.Raise(new ClosePopupEvent(this.gameObject));
    }
}
