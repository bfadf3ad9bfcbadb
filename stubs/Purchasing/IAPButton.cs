// Stand-in for the engine's in-app purchase button (UnityEngine.Purchasing). No store is here:
// a click answers unpaid and completes nothing.
using UnityEngine.Events;
using UnityEngine.UI;

namespace UnityEngine.Purchasing
{
    public class Product
    {
    }

    public class IAPButton : MonoBehaviour
    {
        public string productId;
        public Text titleText;
        public UnityEvent<Product> onPurchaseComplete = new UnityEvent<Product>();

        void Start()
        {
            Button button = GetComponent<Button>();
            if (button)
            {
                button.onClick.AddListener(PurchaseProduct);
            }
        }

        /// <summary>
        /// With no store to ask for the product's title, it shows the product id.
        /// </summary>
        void UpdateText()
        {
            if (titleText)
            {
                titleText.text = productId;
            }
        }

        void PurchaseProduct()
        {
            Debug.Log("IAP: no store here, " + productId + " was not bought");
        }
    }
}
