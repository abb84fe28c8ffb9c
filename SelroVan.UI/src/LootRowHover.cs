using UnityEngine;
using UnityEngine.EventSystems;
using TMPro;

namespace SelroVan.UI
{
    /// <summary>
    /// Puts a row's long-form detail in the shared tooltip after a pause, and
    /// takes it back down when the pointer leaves. The pause is timed on
    /// unscaled time, so it runs while the game is paused.
    /// </summary>
    public class LootRowHover : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        private string detail;
        private bool inside;
        private float restingSince;
        private bool showing;

        public static void Attach(RectTransform row, string detail)
        {
            if (row == null || string.IsNullOrEmpty(detail))
            {
                return;
            }
            row.gameObject.AddComponent<LootRowHover>().detail = detail;
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            inside = true;
            // Re-entering restarts the pause, so a pointer passing across rows does not show a tip
            // for each one.
            restingSince = Time.unscaledTime;
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            inside = false;
            HideTip();
        }

        private void Update()
        {
            // The showing flag makes ShowTip run once per stay. Without it, the tip would be shown
            // again every frame.
            if (!inside || showing)
            {
                return;
            }
            if (Time.unscaledTime - restingSince < 0.5f)
            {
                return;
            }
            ShowTip();
        }

        private void ShowTip()
        {
            // When no tooltip layer exists, showing is left false, and the tip is tried again each
            // frame while the pointer rests.
            if (TooltipLayer.Active == null || string.IsNullOrEmpty(detail))
            {
                return;
            }
            // Anchored to the row's own rect.
            TooltipLayer.Active.Show(detail, (RectTransform)transform, this);
            showing = true;
        }

        private void HideTip()
        {
            if (!showing)
            {
                return;
            }
            showing = false;
            if (TooltipLayer.Active != null)
            {
                // The component passes itself as owner, so the layer can ignore a Hide from a row
                // whose tip has since been replaced.
                TooltipLayer.Active.Hide(this);
            }
        }

        private void OnDisable()
        {
            // A row disabled or destroyed under the pointer gets no exit event, so its tip is
            // taken down here instead.
            inside = false;
            HideTip();
        }
    }
}
