/*
 * Subscribes to the InlineText component's OnHrefClick event while enabled and unsubscribes when
 * disabled; the handler does nothing.
 */
using UnityEngine;
using ObvaZa;

public class ClickTest : MonoBehaviour {
    InlineText _text;

    void Awake() {
        _text = GetComponent<InlineText>();
    }

    void OnEnable() {
        _text.OnHrefClick.AddListener(OnHrefClick);
    }

    void OnDisable() {
        _text.OnHrefClick.RemoveListener(OnHrefClick);
    }

    void OnHrefClick(string hrefName, int id) {
    }
}
