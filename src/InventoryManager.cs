/*
 * Holds the player's money, lantern oil and item list, shows them on the HUD each frame, and runs
 * the shop. Digging adds minerals through AddItems. Shop buttons call the buy, refill, upgrade and
 * sell methods, which spend money and then refresh the price labels through UpdateLabels. The item
 * list and the per-type itemCount dictionary are updated together by every method that changes
 * either. Opening the shop deactivates the player, which also stops oil from draining.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class InventoryManager : MonoBehaviour
{

    const int ladderCost = 20;
    const int oilCost = 1;
    const int backpackCost = 10;
    const int lanternCost = 3;
    /// <summary>
    /// A mineral sells for its ItemType number times this, so an item whose value is 3 fetches 30.
    /// </summary>
    const int costPerMineralLevel = 10;
    const float maxLightRange = 25f;
    const float minLightRange = 1f;

    public Light playerLight;
    

    private static InventoryManager _instance;
    public bool needsUIUpdate = true;
    public int money = 0;
    public int oil = 120;
    public int oilCapacity = 120;
    private float oilTime = 1.5f;
    private float elapsedOil = 0f;
    public int inventoryCapacity = 20;
    public int inventoryCount = 0;
    public List<ItemType> inventory;
    /// <summary>
    /// Start fills this for every type from Flint to Ladder; AddItems indexes it directly, so a
    /// type outside that range would throw KeyNotFoundException.
    /// </summary>
    private Dictionary<ItemType, int> itemCount = new Dictionary<ItemType, int>();
    public Sprite[] itemIcons;
    public Text moneyUI;
    public Slider oilUI;
    public Text inventoryUsageUI;

    public GameObject StoreMenuButton;
    public GameObject ShopWindow;
    public Text LadderCost;
    public Text RefillCost;
    public Text BackpackCost;
    public Text LanternCost;
    public Text MineralValue;

    public static InventoryManager Instance
    {
        get
        {
            return _instance;
        }
    }

    // Use this for initialization
    void Start()
    {
        if (_instance != null)
        {
            Destroy(this);
        }
        _instance = this;

        inventory = new List<ItemType>();

        for (ItemType i = ItemType.Flint; i <= ItemType.Ladder; i++)
        {
            itemCount[i] = 0;
        }
    }

    // Update is called once per frame
    void Update()
    {
        moneyUI.text = string.Format("{0:#,###,##0}", money);
        oilUI.maxValue = oilCapacity;
        oilUI.value = oil;
        inventoryUsageUI.text = inventory.Count.ToString() + "/" + inventoryCapacity.ToString();

        if (!PlayerController.Instance.AboveGround && PlayerController.Instance.IsActive)
        {
            elapsedOil += Time.deltaTime;

            // The loop drains one unit for each whole 1.5 s elapsed, so a 3.2 s gap costs two
            // units and carries 0.2 s forward.
            while (elapsedOil > oilTime)
            {
                oil = Mathf.Clamp(oil - 1, 0, oilCapacity);
                elapsedOil = elapsedOil - oilTime;
            }

            playerLight.enabled = true;
            // The float cast avoids integer division; with 60 of 120 oil the range is 1 + 24 × 0.5
            // = 13.
            playerLight.range = Mathf.Lerp(minLightRange, maxLightRange, (float)oil / oilCapacity);
        }
        else
        {
            playerLight.enabled = false;
        }

        if (needsUIUpdate)
        {
            needsUIUpdate = false;
        }
    }

    public int ItemCount(ItemType type)
    {
        if (itemCount.ContainsKey(type))
        {
            return itemCount[type];
        }
        // Types that were never counted report zero instead of throwing.
        return 0;
    }

    public void RemoveAllMinerals()
    {
        for (ItemType i = ItemType.Flint; i <= ItemType.Emerald; i++)
        {
            // Discards every mineral without paying for it.
            RemoveItems(i, itemCount[i]);
        }
    }

    public bool AddItems(ItemType type, int amount = 1)
    {
        // The add is all or nothing: with 19 of 20 slots used, adding 2 returns false and adds
        // nothing.
        if (inventory.Count + amount > inventoryCapacity)
        {
            return false;
        }
        for (int i = 0; i < amount; i++)
        {
            inventory.Add(type);
        }
        itemCount[type] += amount;
        inventoryCount += amount;
        needsUIUpdate = true;
        return true;
    }

    public bool RemoveItems(ItemType type, int amount = 1)
    {
        List<int> itemLoc = new List<int>();
        for (int i = 0; i < inventory.Count; i++)
        {
            if (inventory[i] == type)
            {
                itemLoc.Add(i);
            }
        }
        if (itemLoc.Count < amount)
        {
            return false;
        }
        // Removing from the highest chosen index down keeps the lower indices valid; with matches
        // at 1, 4 and 6 and an amount of 2, index 4 goes first, then index 1.
        for (int i = amount - 1; i >= 0; i--)
        {
            inventory.RemoveAt(itemLoc[i]);
        }
        itemCount[type] -= amount;
        inventoryCount -= amount;
        needsUIUpdate = true;
        return true;
    }

    public void SellAllMinerals()
    {
        // Walking backwards lets RemoveAt run without skipping the next entry; every type below
        // Ladder counts as a mineral.
        for (int i = inventory.Count - 1; i >= 0; i--)
        {
            if (inventory[i] < ItemType.Ladder)
            {
                money += ((int)inventory[i] * costPerMineralLevel);
                itemCount[inventory[i]] -= 1;
                inventory.RemoveAt(i);
                inventoryCount--;
            }
        }
        UpdateLabels();

        SoundManager.Instance.PlaySound("Button");
    }

    public void EnableShop()
    {
        StoreMenuButton.SetActive(true);
    }

    public void DisableShop()
    {
        StoreMenuButton.SetActive(false);
    }

    public void UpdateLabels()
    {
        LadderCost.text = string.Format("${0:###,##0}", ladderCost);
        // With oilCost at 1, the refill price is just the missing oil.
        RefillCost.text = string.Format("${0:###,##0}", oilCapacity - oil);
        // For example, a 20-slot backpack quotes $200 to upgrade and a 120-unit lantern quotes
        // $360.
        BackpackCost.text = string.Format("${0:###,##0}", inventoryCapacity * backpackCost);
        LanternCost.text = string.Format("${0:###,##0}", oilCapacity * lanternCost);
        int minvalue = 0;
        for (ItemType i = ItemType.Flint; i <= ItemType.Emerald; i++)
        {
            minvalue += (itemCount[i] * (int)i * costPerMineralLevel);
        }
        MineralValue.text = string.Format("${0:###,##0}",  minvalue);
    }

    public void ShowShop()
    {
        UpdateLabels();
        ShopWindow.SetActive(true);
        PlayerController.Instance.IsActive = false;
    }

    public void HideShop()
    {
        ShopWindow.SetActive(false);
        PlayerController.Instance.IsActive = true;
    }

    /// Transactions ///////////////////////////////////////////////////////////

    public void BuyLadder()
    {
        if (inventoryCount >= inventoryCapacity || money < ladderCost)
        {
            SoundManager.Instance.PlaySound("DeniedPurchase");
            return;
        }
        money -= ladderCost;
        AddItems(ItemType.Ladder, 1);
    }

    public void RefillLantern()
    {
        int maxBuy = money / oilCost;
        if (maxBuy == 0)
        {
            SoundManager.Instance.PlaySound("DeniedPurchase");
            return;
        }
        // Buys as much of the missing oil as money allows: with 50 money and 100 of 120 oil it
        // buys 20, leaving 30 money. A full tank buys 0 and charges nothing, with no denied sound.
        int amtToBuy = Mathf.Clamp(oilCapacity - oil, 0, maxBuy);
        money -= amtToBuy;
        oil += amtToBuy;
        UpdateLabels();
    }

    public void UpgradeBackpack()
    {
        int cost = inventoryCapacity * backpackCost;
        if (cost > money)
        {
            SoundManager.Instance.PlaySound("DeniedPurchase");
            return;
        }
        money -= cost;
        // Doubling makes each later upgrade cost twice as much: 20 slots cost 200 to upgrade, then
        // 40 slots cost 400.
        inventoryCapacity *= 2;
        UpdateLabels();
    }

    public void UpgradeLantern()
    {
        int cost = oilCapacity * lanternCost;
        if (cost > money)
        {
            SoundManager.Instance.PlaySound("DeniedPurchase");
            return;
        }
        money -= cost;
        // Oil is not topped up, so a full 120 tank becomes 120 of 240 and the light range falls to
        // 13.
        oilCapacity *= 2;
        UpdateLabels();
    }

    // Singleton Boilerplate
    void OnDestroy()
    {
        // Clears the shared reference only while it still points at this instance.
        if (_instance == this)
            _instance = null;
    }
}
