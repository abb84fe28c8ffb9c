using UnityEngine;

namespace SelroVan.UI
{
    /// <summary>
    /// Marks the part of the interface that stands for what the character wears: an item
    /// dropped on it is put on.
    /// </summary>
    public class EquipmentPanel : MonoBehaviour
    {
        /// <summary>Whether the object is the equipment panel or lies inside it.</summary>
        public static bool IsOver(GameObject hit)
        {
            return hit != null && hit.GetComponentInParent<EquipmentPanel>() != null;
        }
    }
}
