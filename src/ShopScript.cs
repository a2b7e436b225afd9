/*
 * Opens the inventory shop while a Player-tagged collider is inside this trigger and closes it
 * when that collider leaves.
 */
using UnityEngine;

public class ShopScript : MonoBehaviour
{
    void OnTriggerEnter2D(Collider2D collision)
    {
        if (collision.tag == "Player")
        {
            InventoryManager.Instance.EnableShop();
        }
    }

    void OnTriggerExit2D(Collider2D collision)
    {
        if (collision.tag == "Player")
        {
            InventoryManager.Instance.DisableShop();
        }
    }
}
