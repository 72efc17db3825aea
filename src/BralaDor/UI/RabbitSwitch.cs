using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace BralaDor
{
    /// <summary>
    /// On/off switch built on a 0..1 slider: a tap flips the value between 0 and 1 (raising
    /// onValueChanged), and the fill takes changeColor as the value goes to 1.
    /// </summary>
    public class RabbitSwitch : Slider, IPointerClickHandler
    {
        /// <summary>Fill colour when on.</summary>
        public Color changeColor = Color.white;
        Color offColor;
        bool offColorRead;

        public void OnPointerClick(PointerEventData eventData)
        {
            if (!IsInteractable())
                return;
            value = value > 0.5f ? minValue : maxValue;
        }

        void LateUpdate()
        {
            if (fillRect == null)
                return;
            Graphic fill = fillRect.GetComponent<Graphic>();
            if (fill == null)
                return;
            if (!offColorRead)
            {
                offColor = fill.color;
                offColorRead = true;
            }
            fill.color = Color.Lerp(offColor, changeColor, normalizedValue);
        }
    }
}
