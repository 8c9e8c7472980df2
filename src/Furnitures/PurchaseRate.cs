/*
 * Holds a furniture's list of item-tag and rate pairs, with Empty as a shared instance that has
 * none.
 */
using Godot;

public class PurchaseRate
{
    public (Item.Tags Tag , float Rate)[] Rates { get; }

    public PurchaseRate(params (Item.Tags, float)[] rates)
    {
        Rates = rates;
    }

    public static readonly PurchaseRate Empty = new PurchaseRate(new (Item.Tags Tag, float Rate)[] { });
}
