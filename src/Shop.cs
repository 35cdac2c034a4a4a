/*
 * Diamond and no-ads store popup. Start hides packages that do not apply, keeps each button's
 * label price for analytics and shows store-localized prices instead. PurchasePackage starts a
 * purchase and logs it. CompletedPurchase grants the package, with id 1 as no-ads and other ids
 * paid in diamonds read from the package label. Closing also ends the continue screen's pay wait
 * when it is open.
 */
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;

public class Shop : PopupUI {

    public static Shop instance;

    public Text title;

    /// <summary>
    /// Label prices of packages 1 to 5 as laid out in the scene, indexed by id - 1; kept for
    /// analytics after the labels show store prices.
    /// </summary>
    string[] originalPrice;

    bool isNeedMore = false;

    private void Start()
    {
        instance = this;
        AnalyticHelper.instance.SetCurrentLocation(LOCATION_NAME.SHOP);

        if (RemoteCfg.GetBool(RemoteCfg.Key.Enable_VideoDiamondAtHome))
        {
            UpdateNoFreeDiamond();
        }

        if (Configuration.instance.isNoAds)
        {
            UpdateNoAds();
        }

        AnalyticHelper.IAP_Impression();
        originalPrice = new string[5];
        // Packages 1 to 5 map to store product ids 1 to 5; when the store returns no product, the
        // scene label stays.
        for (int i = 1; i <= 5; i++)
        {
            Text text = transform.Find("Window/Package" + i + "/Btn").GetChild(0).GetComponent<Text>();
            originalPrice[i - 1] = text.text;
            Product product = InAppPurchaser.instance.GetProduct(i);
            if (product != null)
            {
                text.text = product.metadata.localizedPriceString;
            }
        }
    }

    private void UpdateNoFreeDiamond()
    {
        GameObject item1 = transform.Find("Window/Package0").gameObject;
        GameObject item2 = transform.Find("Window/Package1").gameObject;
        GameObject item3 = transform.Find("Window/Package2").gameObject;
        GameObject item4 = transform.Find("Window/Package3").gameObject;
        GameObject item5 = transform.Find("Window/Package4").gameObject;
        GameObject item6 = transform.Find("Window/Package5").gameObject;
        item1.SetActive(false);
        // Package1 takes Package0's place and the rest stack below it one SongList.itemHeight
        // apart.
        item2.transform.localPosition = item1.transform.localPosition;
        item3.transform.localPosition = item2.transform.localPosition + Vector3.down * SongList.itemHeight;
        item4.transform.localPosition = item2.transform.localPosition + Vector3.down * SongList.itemHeight * 2;
        item5.transform.localPosition = item2.transform.localPosition + Vector3.down * SongList.itemHeight * 3;
        item6.transform.localPosition = item2.transform.localPosition + Vector3.down * SongList.itemHeight * 4;
    }

    private void UpdateNoAds()
    {
        // Package1 is the no-ads offer; packages 2 to 5 move up into its slot and below it.
        GameObject item1 = transform.Find("Window/Package1").gameObject;
        GameObject item2 = transform.Find("Window/Package2").gameObject;
        GameObject item3 = transform.Find("Window/Package3").gameObject;
        GameObject item4 = transform.Find("Window/Package4").gameObject;
        GameObject item5 = transform.Find("Window/Package5").gameObject;
        item1.SetActive(false);
        // Positions are relative to Package1's current place, so after UpdateNoFreeDiamond has
        // moved it into Package0's slot, both hidden rows close up.
        item2.transform.localPosition = item1.transform.localPosition;
        item3.transform.localPosition = item1.transform.localPosition + Vector3.down * SongList.itemHeight;
        item4.transform.localPosition = item1.transform.localPosition + Vector3.down * SongList.itemHeight * 2;
        item5.transform.localPosition = item1.transform.localPosition + Vector3.down * SongList.itemHeight * 3;
    }

    public void SetNeedMore(int x)
    {
        title.text = LocalizationManager.instance.GetLocalizedValue("NEED_MORE_DIAMONDS").Replace("{0}", x.ToString());
        isNeedMore = true;
    }

    public bool IsNeedMore()
    {
        return isNeedMore;
    }

    public void PurchasePackage(int id)
    {        
        SoundManager.instance.PlayGameButton();
        InAppPurchaser.instance.BuyProduct(id);
        // The package label holds the diamonds as text and is logged as shown; id must be 1 to 5
        // to index originalPrice.
        string diamondRcv = transform.Find("Window/Package"+id+"/Text").GetComponent<Text>().text;
        AnalyticHelper.IAP_Click(InAppPurchaser.instance.GetProductID(id), diamondRcv, originalPrice[id-1]);
    }    

    public void CompletedPurchase(int id)
    {
        if (isNeedMore)
        {
            AnalyticHelper.NeedMore("popup_shop_purchase");
        }    

        if (id == 1)
        {
            Configuration.instance.AddNoAds();
            UpdateNoAds();
        }
        else
        {
            // Parses the label, so "+500" grants 500; a label that is not a number after removing
            // the plus throws.
            int diamond = int.Parse(transform.Find("Window/Package" + id + "/Text").GetComponent<Text>().text.Replace("+", string.Empty));
            TopBar.instance.UpdateDiamond(diamond, Income_Type.IAP);
        }        

        Util.ShowMessage(LocalizationManager.instance.GetLocalizedValue("PURCHASE_SUCCESS"));
    }

    public new void Close()
    {
        base.Close();
        if (UIController.ui != null && UIController.ui.continueui.gameObject.activeSelf)
        {
            UIController.ui.continueui.GetComponent<ContinueUI>().EndWaitPay();
        }
    }

}
