/*
 * Plain data for one cart entry: purchase or refund kind, name, price and icon.
 */
using UnityEngine;

public class CartItem
{
    public string id;
    public Type purchaseType;

    public string name;
    public string priceID;
    public int price;

    public Sprite icon;

    public enum Type
    {
        Purchase,
        Refund
    }
}
