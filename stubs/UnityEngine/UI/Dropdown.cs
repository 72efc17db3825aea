// Stand-in for Unity's UnityEngine.UI.Dropdown: a list of options with a selected index shown on the
// caption. Show() builds the pop-up list; the touch screen's `select` sets the value directly.
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public class Dropdown : Selectable, IPointerClickHandler, ISubmitHandler
	{
		[Serializable]
		public class OptionData
		{
			[SerializeField] string m_Text;
			[SerializeField] Sprite m_Image;

			public string text { get { return m_Text; } set { m_Text = value; } }
			public Sprite image { get { return m_Image; } set { m_Image = value; } }

			public OptionData() { }
			public OptionData(string text) { this.text = text; }
			public OptionData(Sprite image) { this.image = image; }
			public OptionData(string text, Sprite image) { this.text = text; this.image = image; }
		}

		[Serializable]
		public class OptionDataList
		{
			[SerializeField] List<OptionData> m_Options = new List<OptionData>();
			public List<OptionData> options { get { return m_Options; } set { m_Options = value; } }
		}

		[Serializable]
		public class DropdownEvent : UnityEvent<int> { }

		/// <summary>One row of the opened list (on the template's item, with its Toggle).</summary>
		protected internal class DropdownItem : MonoBehaviour, IPointerEnterHandler, ICancelHandler
		{
			[SerializeField] Text m_Text;
			[SerializeField] Image m_Image;
			[SerializeField] RectTransform m_RectTransform;
			[SerializeField] Toggle m_Toggle;

			public Text text { get { return m_Text; } set { m_Text = value; } }
			public Image image { get { return m_Image; } set { m_Image = value; } }
			public RectTransform rectTransform { get { return m_RectTransform; } set { m_RectTransform = value; } }
			public Toggle toggle { get { return m_Toggle; } set { m_Toggle = value; } }

			public virtual void OnPointerEnter(PointerEventData eventData) { if (EventSystem.current != null) EventSystem.current.SetSelectedGameObject(gameObject); }
			public virtual void OnCancel(BaseEventData eventData)
			{
				Dropdown dropdown = GetComponentInParent<Dropdown>();
				if (dropdown) dropdown.Hide();
			}
		}

		[SerializeField] RectTransform m_Template;
		[SerializeField] Text m_CaptionText;
		[SerializeField] Image m_CaptionImage;
		[SerializeField] int m_Value;
		[SerializeField] OptionDataList m_Options = new OptionDataList();
		[SerializeField] DropdownEvent m_OnValueChanged = new DropdownEvent();

		/// <summary>The list shown on a tap (inactive in the prefab); it has a Toggle item with a DropdownItem.</summary>
		public RectTransform template { get { return m_Template; } set { m_Template = value; } }
		public Text captionText { get { return m_CaptionText; } set { m_CaptionText = value; RefreshShownValue(); } }
		internal override void OnPlaceholder()
		{
			base.OnPlaceholder();
			m_CaptionText = PlaceholderChild("Label").GetComponent<Text>();
			// As Unity's default dropdown: an inactive Template whose Item is a Toggle with an Item Label.
			PlaceholderChild("Template/Viewport/Content/Item/Item Label").GetComponent<Text>();
			PlaceholderChild("Template/Viewport/Content/Item").GetComponent<Toggle>();
			m_Template = PlaceholderChild("Template");
			m_Template.gameObject.SetActive(false);
		}
		public Image captionImage { get { return m_CaptionImage; } set { m_CaptionImage = value; RefreshShownValue(); } }
		public List<OptionData> options { get { return m_Options.options; } set { m_Options.options = value; RefreshShownValue(); } }
		public DropdownEvent onValueChanged { get { return m_OnValueChanged; } set { m_OnValueChanged = value; } }

		/// <summary>Index of the selected option; setting a different index (clamped to the options) shows
		/// it and raises onValueChanged.</summary>
		public int value
		{
			get { return m_Value; }
			set
			{
				if (value == m_Value || options.Count == 0) return;
				m_Value = Mathf.Clamp(value, 0, options.Count - 1);
				RefreshShownValue();
				m_OnValueChanged.Invoke(m_Value);
			}
		}

		/// <summary>Selects the option at index (clamped) and shows it without raising onValueChanged.</summary>
		public void SetValueWithoutNotify(int index)
		{
			m_Value = options.Count == 0 ? 0 : Mathf.Clamp(index, 0, options.Count - 1);
			RefreshShownValue();
		}

		/// <summary>Shows the selected option's text and image on the caption.</summary>
		public void RefreshShownValue()
		{
			OptionData data = options.Count > 0 ? options[Mathf.Clamp(m_Value, 0, options.Count - 1)] : null;
			if (m_CaptionText != null) m_CaptionText.text = data != null && data.text != null ? data.text : "";
			if (m_CaptionImage != null)
			{
				m_CaptionImage.sprite = data != null ? data.image : null;
				m_CaptionImage.enabled = m_CaptionImage.sprite != null;
			}
		}

		public void AddOptions(List<OptionData> options) { this.options.AddRange(options); RefreshShownValue(); }
		public void AddOptions(List<string> options)
		{
			for (int i = 0; i < options.Count; i++) this.options.Add(new OptionData(options[i]));
			RefreshShownValue();
		}
		public void AddOptions(List<Sprite> options)
		{
			for (int i = 0; i < options.Count; i++) this.options.Add(new OptionData(options[i]));
			RefreshShownValue();
		}

		public void ClearOptions()
		{
			options.Clear();
			m_Value = 0;
			RefreshShownValue();
		}

		protected override void Start()
		{
			base.Start();
			RefreshShownValue();
		}

		[NonSerialized] GameObject m_Dropdown;

		public virtual void OnPointerClick(PointerEventData eventData) { Show(); }
		public virtual void OnSubmit(BaseEventData eventData) { Show(); }

		/// <summary>Opens the list: a copy of the template with one item per option, the selected one on;
		/// turning an item on selects its option and closes the list.</summary>
		public void Show()
		{
			if (!IsActive() || !IsInteractable() || m_Dropdown != null) return;
			if (m_Template == null) { Debug.LogError("The dropdown template is not assigned. The template needs to be assigned and must have a child GameObject with a Toggle component serving as the item.", this); return; }
			m_Dropdown = CreateDropdownList(m_Template.gameObject);
			m_Dropdown.name = "Dropdown List";
			m_Dropdown.SetActive(true);
			m_Dropdown.transform.SetParent(m_Template.parent, false);
			DropdownItem itemTemplate = m_Dropdown.GetComponentInChildren<DropdownItem>(true);
			if (itemTemplate == null)
			{
				Toggle t = m_Dropdown.GetComponentInChildren<Toggle>(true);
				if (t == null) { Debug.LogError("The dropdown template is not valid.", this); DestroyDropdownList(m_Dropdown); m_Dropdown = null; return; }
				itemTemplate = t.gameObject.AddComponent<DropdownItem>();
				itemTemplate.toggle = t;
				itemTemplate.rectTransform = (RectTransform)t.transform;
				var texts = t.GetComponentsInChildren<Text>(true);
				if (texts.Length > 0) itemTemplate.text = texts[0];
			}
			itemTemplate.gameObject.SetActive(true);
			for (int i = 0; i < options.Count; ++i)
			{
				OptionData data = options[i];
				DropdownItem item = CreateItem(itemTemplate);
				item.gameObject.SetActive(true);
				item.transform.SetParent(itemTemplate.transform.parent, false);
				item.gameObject.name = "Item " + i + (data.text != null ? ": " + data.text : "");
				if (item.text) item.text.text = data.text;
				if (item.image) { item.image.sprite = data.image; item.image.enabled = item.image.sprite != null; }
				if (item.toggle)
				{
					item.toggle.isOn = value == i;
					int index = i;
					Toggle toggle = item.toggle;
					item.toggle.onValueChanged.AddListener(x => OnSelectItem(toggle, index));
				}
			}
			itemTemplate.gameObject.SetActive(false);
		}

		// A tap on the selected item turns it off; it is turned on again and still chosen.
		void OnSelectItem(Toggle toggle, int index)
		{
			if (!toggle.isOn) { toggle.isOn = true; return; }
			if (m_Dropdown == null) return;
			value = index;
			Hide();
		}

		/// <summary>Closes the list.</summary>
		public void Hide()
		{
			if (m_Dropdown != null) DestroyDropdownList(m_Dropdown);
			m_Dropdown = null;
		}

		protected virtual GameObject CreateDropdownList(GameObject template) { return Instantiate(template); }
		protected virtual void DestroyDropdownList(GameObject dropdownList) { Destroy(dropdownList); }
		protected virtual DropdownItem CreateItem(DropdownItem itemTemplate) { return Instantiate(itemTemplate); }
	}
}
