/*
 * Slides a minimap info panel off to the right and back with DOTween, and points minimapObject at
 * the player bus's GPS object when it initializes. Hide and Show share one tween handle and each
 * kills the running tween first, so two moves never pull the panel at once. Show always returns
 * the panel to the position Hide last stored.
 */
using UnityEngine;
using BusSimulator.CustomEVP;
using DG.Tweening;

namespace BusSimulator.UI
{
    [System.Serializable]
    public class AttachTo : MinimapPlacement
    {
        private DG.Tweening.Tween tweening;
        private RectTransform rect;
        public override void Initialize()
        {
            base.Initialize();
            if (panelInfoObject != null)
            {
                rect = panelInfoObject.GetComponent<RectTransform>();
            }

            // minimapObject is replaced only when a player bus exists; otherwise it keeps whatever
            // the base Initialize left.
            if (GameController.Instance.playerBus != null)
            {
                minimapObject = GameController.Instance.playerBus.GetComponent<BUSSIDVehicleVisualEffects>().gps;
            }
        }

        public override void Hide()
        {
            // The resting point is recorded only while the panel is shown and not moving. A Hide
            // pressed during a Show slide keeps the earlier point instead of a half-way one.
            if (!isHidden && (tweening == null || !tweening.IsActive()))
            {
                panelInfoStartPos = panelInfoObject.transform.position;
            }
            if (tweening != null)
            {
                tweening.Kill();
            }

            // The resting shown position is the return point for Show. The panel then slides right
            // by 2.5 panel widths; a 200-wide panel moves 500 units.
            tweening = panelInfoObject.transform.DOMove(new Vector3(panelInfoStartPos.x + 2.5f * rect.sizeDelta.x, panelInfoStartPos.y, panelInfoStartPos.z), 0.65f).SetEase(Ease.OutQuart);
            showButton.gameObject.SetActive(true);
            isHidden = true;
        }

        public override void Show()
        {
            if (tweening != null)
            {
                tweening.Kill();
            }

            tweening = panelInfoObject.transform.DOMove(panelInfoStartPos, 1.0f).SetEase(Ease.InQuart);
            showButton.gameObject.SetActive(false);
            isHidden = false;
        }
    }
}
