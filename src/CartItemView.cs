/*
 * Fills one cart row with a CartItem's name, icon, purchase or refund label and price.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Globalization;

public class CartItemView : MonoBehaviour
{
    public Text nameText;
    public Image iconImage;
    public Text modeText;
    public Text costText;
    public Button cancelButton;

    public void Set(CartItem cartItem)
    {
        nameText.text = cartItem.name;
        iconImage.sprite = cartItem.icon;

        modeText.text = cartItem.purchaseType.ToString();
        // The id-ID culture groups with periods, so 25000 shows as "Rp. 25.000".
        costText.text = "Rp. " + string.Format(new CultureInfo("id-ID"), "{0:N0}", cartItem.price);
    }
}
