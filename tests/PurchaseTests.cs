/*
 * Tests PurchaseController with a product table read from JSON, whose results come back as
 * flowchart messages named after the product, such as coins_SUCCESS and coins_FAIL, or through
 * GetErrorMessage. Tests run one frame before buying or restoring.
 */
using System.Collections.Generic;
using Fungus;
using UnityEngine;
using UnityEngine.Purchasing;
using Xunit;

public class PurchaseTests : Scene
{
    readonly PurchaseController shop;
    readonly List<string> heard;

    public PurchaseTests()
    {
        var flowchart = new GameObject("Flowchart").AddComponent<Flowchart>();
        heard = Hear(flowchart, "coins_SUCCESS", "coins_FAIL", "INIT_FAIL", "NETWORK_ENABLE");
        shop = flowchart.gameObject.AddComponent<PurchaseController>();
        shop.flowchart = flowchart;
        // In Unity's ProductType enum, productType 0 is Consumable and 1 is NonConsumable, as the
        // table test checks.
        JsonUtility.FromJsonOverwrite(@"{""itemList"":{""list"":[{""Id"":""coins"",""productType"":0},{""Id"":""noads"",""productType"":1}]}}", shop);
    }

    [Fact]
    public void PurchaseIsDeclinedUnpaidAndSucceedsWhenTheStorePays()
    {
        Host.Frame(0.1f);
        shop.Purchase("coins");
        Assert.Equal(new[] { "coins_FAIL" }, heard);
        Assert.Equal("PaymentDeclined", shop.GetErrorMessage());

        StandInStore.Pays = true;
        try { shop.Purchase("coins"); }
        finally { StandInStore.Pays = false; }
        Assert.Equal("coins_SUCCESS", heard[1]);
    }

    [Fact]
    public void NoNetworkUnknownProductAndEmptyTable()
    {
        Host.Frame(0.1f);
        // An id that is not in the table sends no message at all.
        shop.Purchase("unknown");
        Assert.Empty(heard);

        Application.internetReachability = NetworkReachability.NotReachable;
        shop.Purchase("coins");
        Assert.Equal(new[] { "NETWORK_ENABLE" }, heard);
        Assert.Equal("ネットワークに接続できません。", shop.GetErrorMessage());

        // A second controller with no items uses the same flowchart, and after a frame it reports
        // INIT_FAIL there.
        var empty = new GameObject("Empty").AddComponent<PurchaseController>();
        empty.flowchart = shop.flowchart;
        Host.Frame(0.1f);
        Assert.Equal("INIT_FAIL", heard[1]);
    }

    [Fact]
    public void RestoreRunsOnlyOnApplePlatforms()
    {
        Host.Frame(0.1f);
        Assert.Contains("Not supported on this platform.", Log(shop.RestorePurchases));
        // Switching the platform to iPhone lets the restore run and log success.
        Application.platform = RuntimePlatform.IPhonePlayer;
        Assert.Contains("Restore Succeded.", Log(shop.RestorePurchases));
    }

    [Fact]
    public void ItemTableMapsEachProductToItsType()
    {
        var table = shop.itemList.GetTable();
        Assert.Equal(ProductType.Consumable, table["coins"]);
        Assert.Equal(ProductType.NonConsumable, table["noads"]);
    }
}
