// Stand-in for Unity's UnityEngine.UI.InputField: a text field whose text, when set, is validated and
// cut to the character limit, shown on its textComponent and reported through onValueChanged.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	/// <summary>
	/// Both text setters pass through SetText, which filters, limits and stores the text and then
	/// refreshes the label. Focus is a flag that clicks, submits and the activate calls flip.
	/// Unlike Unity, this stub reads no keys and changes focus at once.
	/// </summary>
	public class InputField : Selectable, IPointerClickHandler, ISubmitHandler
	{
		public enum ContentType { Standard, Autocorrected, IntegerNumber, DecimalNumber, Alphanumeric, Name, EmailAddress, Password, Pin, Custom }
		public enum InputType { Standard, AutoCorrect, Password }
		public enum CharacterValidation { None, Integer, Decimal, Alphanumeric, Name, EmailAddress }
		public enum LineType { SingleLine, MultiLineSubmit, MultiLineNewline }

		public delegate char OnValidateInput(string text, int charIndex, char addedChar);

		[Serializable] public class SubmitEvent : UnityEvent<string> { }
		[Serializable] public class OnChangeEvent : UnityEvent<string> { }

		[SerializeField] protected Text m_TextComponent;
		[SerializeField] protected Graphic m_Placeholder;
		[SerializeField] ContentType m_ContentType = ContentType.Standard;
		[SerializeField] InputType m_InputType = InputType.Standard;
		[SerializeField] CharacterValidation m_CharacterValidation = CharacterValidation.None;
		[SerializeField] LineType m_LineType = LineType.SingleLine;
		[SerializeField] int m_CharacterLimit;
		[SerializeField] bool m_ReadOnly;
		[SerializeField] SubmitEvent m_OnEndEdit = new SubmitEvent();
		[SerializeField] OnChangeEvent m_OnValueChanged = new OnChangeEvent();
		[SerializeField] protected string m_Text = string.Empty;
		[NonSerialized] bool m_HasFocus;

		public Text textComponent { get { return m_TextComponent; } set { m_TextComponent = value; UpdateLabel(); } }
		internal override void OnPlaceholder() { base.OnPlaceholder(); m_TextComponent = PlaceholderChild("Text").GetComponent<Text>(); m_Placeholder = PlaceholderChild("Placeholder").GetComponent<Text>(); }
		public Graphic placeholder { get { return m_Placeholder; } set { m_Placeholder = value; UpdateLabel(); } }
		public int characterLimit { get { return m_CharacterLimit; } set { m_CharacterLimit = Math.Max(0, value); } }
		public bool readOnly { get { return m_ReadOnly; } set { m_ReadOnly = value; } }
		public LineType lineType { get { return m_LineType; } set { m_LineType = value; } }
		/// <summary>
		/// Unity switches contentType to Custom when inputType or characterValidation is set; these
		/// setters leave contentType as it was.
		/// </summary>
		public InputType inputType { get { return m_InputType; } set { m_InputType = value; } }
		public CharacterValidation characterValidation { get { return m_CharacterValidation; } set { m_CharacterValidation = value; } }
		public SubmitEvent onEndEdit { get { return m_OnEndEdit; } set { m_OnEndEdit = value; } }
		public OnChangeEvent onValueChanged { get { return m_OnValueChanged; } set { m_OnValueChanged = value; } }
		public OnValidateInput onValidateInput { get; set; }
		public bool isFocused { get { return m_HasFocus; } }

		/// <summary>Sets the validation, line and input type that the content type stands for.</summary>
		public ContentType contentType
		{
			get { return m_ContentType; }
			set
			{
				m_ContentType = value;
				switch (value)
				{
					case ContentType.Standard: m_InputType = InputType.Standard; m_CharacterValidation = CharacterValidation.None; break;
					case ContentType.Autocorrected: m_InputType = InputType.AutoCorrect; m_CharacterValidation = CharacterValidation.None; break;
					case ContentType.IntegerNumber: m_LineType = LineType.SingleLine; m_InputType = InputType.Standard; m_CharacterValidation = CharacterValidation.Integer; break;
					case ContentType.DecimalNumber: m_LineType = LineType.SingleLine; m_InputType = InputType.Standard; m_CharacterValidation = CharacterValidation.Decimal; break;
					case ContentType.Alphanumeric: m_LineType = LineType.SingleLine; m_InputType = InputType.Standard; m_CharacterValidation = CharacterValidation.Alphanumeric; break;
					case ContentType.Name: m_LineType = LineType.SingleLine; m_InputType = InputType.Standard; m_CharacterValidation = CharacterValidation.Name; break;
					case ContentType.EmailAddress: m_LineType = LineType.SingleLine; m_InputType = InputType.Standard; m_CharacterValidation = CharacterValidation.EmailAddress; break;
					case ContentType.Password: m_LineType = LineType.SingleLine; m_InputType = InputType.Password; m_CharacterValidation = CharacterValidation.None; break;
					case ContentType.Pin: m_LineType = LineType.SingleLine; m_InputType = InputType.Password; m_CharacterValidation = CharacterValidation.Integer; break;
				}
			}
		}

		/// <summary>Setting validates each character, cuts to characterLimit, updates the label and raises
		/// onValueChanged when the text changed.</summary>
		public string text
		{
			get { return m_Text; }
			set { SetText(value, true); }
		}

		/// <summary>Sets the text as the property does, without raising onValueChanged.</summary>
		public void SetTextWithoutNotify(string input) { SetText(input, false); }

		void SetText(string value, bool sendCallback)
		{
			{
				if (m_Text == value) return;
				if (value == null) value = "";
				value = value.Replace("\0", string.Empty);
				if (m_LineType == LineType.SingleLine) value = value.Replace("\n", "").Replace("\t", "");
				if (onValidateInput != null || m_CharacterValidation != CharacterValidation.None)
				{
					m_Text = "";
					OnValidateInput validator = onValidateInput ?? Validate;
					int count = m_CharacterLimit > 0 ? Math.Min(m_CharacterLimit, value.Length) : value.Length;
					for (int i = 0; i < count; ++i)
					{
						char c = validator(m_Text, m_Text.Length, value[i]);
						if (c != 0) m_Text += c;
					}
				}
				else
				{
					m_Text = m_CharacterLimit > 0 && value.Length > m_CharacterLimit ? value.Substring(0, m_CharacterLimit) : value;
				}
				if (sendCallback) m_OnValueChanged.Invoke(m_Text);
				UpdateLabel();
			}
		}

		/// <summary>Unity's built-in check of one typed character; 0 rejects it.</summary>
		protected char Validate(string text, int pos, char ch)
		{
			switch (m_CharacterValidation)
			{
				case CharacterValidation.None: return ch;
				case CharacterValidation.Integer:
				case CharacterValidation.Decimal:
					if (pos == 0 && text.Length > 0 && text[0] == '-') return (char)0;
					if (ch >= '0' && ch <= '9') return ch;
					if (ch == '-' && pos == 0) return ch;
					if (ch == '.' && m_CharacterValidation == CharacterValidation.Decimal && !text.Contains(".")) return ch;
					return (char)0;
				case CharacterValidation.Alphanumeric:
					return char.IsLetterOrDigit(ch) && ch < 128 ? ch : (char)0;
				case CharacterValidation.Name:
					// Unity also capitalizes the first letter of each word, lowercases the rest
					// and rejects a space or apostrophe next to another. This stub keeps each
					// letter, space and apostrophe as given.
					return char.IsLetter(ch) || ch == ' ' || ch == '\'' ? ch : (char)0;
				case CharacterValidation.EmailAddress:
					return char.IsLetterOrDigit(ch) && ch < 128 || "@.!#$%&'*+-/=?^_`{|}~".IndexOf(ch) >= 0 ? ch : (char)0;
			}
			return ch;
		}

		void UpdateLabel()
		{
			if (m_Placeholder != null) m_Placeholder.enabled = string.IsNullOrEmpty(m_Text);
			if (m_TextComponent != null)
				m_TextComponent.text = m_InputType == InputType.Password ? new string('*', m_Text.Length) : m_Text;
		}

		/// <summary>Focuses the field (the keyboard would open).</summary>
		public void ActivateInputField()
		{
			if (!isActiveAndEnabled || !IsInteractable()) return;
			// Unity only sets focus in the field's next LateUpdate; here isFocused is true at
			// once.
			m_HasFocus = true;
		}

		/// <summary>Ends editing: loses focus and raises onEndEdit with the text.</summary>
		public void DeactivateInputField()
		{
			if (!m_HasFocus) return;
			m_HasFocus = false;
			m_OnEndEdit.Invoke(m_Text);
		}

		public virtual void OnPointerClick(PointerEventData eventData)
		{
			if (eventData.button != PointerEventData.InputButton.Left) return;
			ActivateInputField();
		}

		public virtual void OnSubmit(BaseEventData eventData)
		{
			if (!IsActive() || !IsInteractable()) return;
			// Unity's OnSubmit only activates an unfocused field, while here a focused field is
			// deactivated and raises onEndEdit.
			if (!m_HasFocus) ActivateInputField(); else DeactivateInputField();
		}

		protected override void OnDisable()
		{
			// Unity deactivates the field here, which raises onEndEdit; this stub only drops the
			// focus flag.
			m_HasFocus = false;
			base.OnDisable();
		}
	}
}
