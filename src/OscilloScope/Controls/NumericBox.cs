/*
 * A WPF TextBox that keeps a decimal Value and its Text in step under one of three NumericStyle
 * formats. Keystrokes are checked before they reach the text: OnPreviewTextInput handles typed
 * characters and OnPreviewKeyDown handles Backspace and Delete. Each builds the text the key would
 * produce and rejects the key unless IsDec or IsHex accepts that text. An accepted Text change is
 * parsed into Value by OnTextChanged. CoerceValue clamps Value to Minimum..Maximum, and
 * OnValueChanged writes the clamped number back as Text.
 */
namespace	MotionStudio.Controls
{
	using	System;
	using	System.Windows;
	using	System.Windows.Controls;
	using	System.Windows.Input;

	/// <summary>
	/// 数値取り扱い用テキストボックス
	/// </summary>
	public class	NumericBox : TextBox
	{
		/// <summary>
		/// 数値取り扱いスタイルのダプダンシープロパティ定義
		/// </summary>
		public static readonly	DependencyProperty	NumericStyleProperty =
									DependencyProperty.Register("NumericStyle", typeof(NumericStyle), typeof(NumericBox),
									new	PropertyMetadata(NumericStyle.Float));

		/// <summary>
		/// 小数点以下の桁数の定義
		/// </summary>
		public static readonly	DependencyProperty	DecimalProperty =
									DependencyProperty.Register("Decimal",typeof(int),typeof(NumericBox),
									new	PropertyMetadata(0));

		/// <summary>
		/// 数値のダプダンシープロパティ定義
		/// </summary>
		public static readonly	DependencyProperty	ValueProperty =
									DependencyProperty.Register("Value", typeof(decimal), typeof(NumericBox),
									new FrameworkPropertyMetadata(decimal.One, OnValueChanged, CoerceValue));

		/// <summary>
		/// 最小値のダプダンシープロパティ定義
		/// </summary>
		public static readonly	DependencyProperty	MinimumProperty =
									DependencyProperty.Register("Minimum", typeof(decimal), typeof(NumericBox),
									new	PropertyMetadata(decimal.MinValue));

		/// <summary>
		/// 最大値のダプダンシープロパティ定義
		/// </summary>
		public static readonly	DependencyProperty	MaximumProperty =
									DependencyProperty.Register("Maximum", typeof(decimal), typeof(NumericBox),
									new PropertyMetadata(decimal.MaxValue));

		/// <summary>
		/// コンストラクター
		/// </summary>
		public			NumericBox()
		{
		}

		/// <summary>
		/// スタティックコンストラクター
		/// </summary>
		static	NumericBox()
		{
			// 入力文字列ダプダンシープロパティのオーバーライドと入力変更時のメソッドを登録
			TextProperty.OverrideMetadata(typeof(NumericBox),new FrameworkPropertyMetadata(string.Empty,OnTextChanged));
		}

		/// <summary>
		/// 数値取り扱いスタイルのプロパティ定義
		/// </summary>
		public			NumericStyle		NumericStyle
		{
			get	{	return	(NumericStyle)GetValue(NumericStyleProperty);	}
			set	{	SetValue(NumericStyleProperty,value);	}
		}

		/// <summary>
		/// 小数点以下の桁数のプロパティ定義
		/// </summary>
		public			int		Decimal
		{
			get	{	return	(int)GetValue(DecimalProperty);	}
			set	{	SetValue(DecimalProperty,value);	}
		}

		/// <summary>
		/// 数値プロパティ定義
		/// </summary>
		public			decimal	Value
		{
			get	{   return (decimal)GetValue(ValueProperty);   }
			set	{   SetValue(ValueProperty, value);   }
		}

		/// <summary>
		/// 数値変更時に発生するイベント
		/// </summary>
		/// <param name="d">通知を送信したクラス</param>
		/// <param name="e">通知の内容</param>
		private	static	void	OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			NumericBox ctrl = (NumericBox)d;

			// Float and Integer both print with decimal.ToString. HexNumber first truncates toward
			// zero to long, so a Value of 26.9 shows as "1A".
			switch (ctrl.NumericStyle)
			{
			case NumericStyle.Float:
				ctrl.Text = ((decimal)e.NewValue).ToString();
				break;
			case NumericStyle.HexNumber:
				ctrl.Text = string.Format("{0:X}", (long)((decimal)e.NewValue));
				break;
			case NumericStyle.Integer:
				ctrl.Text = ((decimal)e.NewValue).ToString();
				break;
			default:
				ctrl.Text = string.Empty;
				break;
			}
		}

		/// <summary>
		/// 強制的に数値を範囲内にします
		/// </summary>
		/// <param name="d">強制変更を通知を送信したクラス</param>
		/// <param name="value">変更仕様とする数値</param>
		/// <returns>範囲内に丸められた数値</returns>
		private	static	object	CoerceValue(DependencyObject d,object value)
		{
			var	ctrl = (NumericBox)d;
			var	retVal = (decimal)value;

			// Clamping runs on every set of Value, including the one made by OnTextChanged. With
			// Maximum 100, typing "150" stores 100. If the stored value changes, OnValueChanged
			// then rewrites Text to "100", which parses back to the same 100 and stops.
			retVal = retVal < ctrl.Minimum ? ctrl.Minimum : retVal;
			retVal = retVal > ctrl.Maximum ? ctrl.Maximum : retVal;

			return	retVal;
		}

		/// <summary>
		/// 下限値のプロパティ定義
		/// </summary>
		public			decimal	Minimum
		{
			get	{   return (decimal)GetValue(MinimumProperty);   }
			set	{   SetValue(MinimumProperty, value);   }
		}

		/// <summary>
		/// 上限値のプロパティ定義
		/// </summary>
		public			decimal	Maximum
		{
			get	{   return (decimal)GetValue(MaximumProperty);   }
			set	{   SetValue(MaximumProperty, value);   }
		}

		/// <summary>
		/// 入力テキストを変更した時に発生したイベント
		/// </summary>
		/// <param name="d">イベント発生オブジェクト</param>
		/// <param name="e">通知の内容</param>
		private	static	void	OnTextChanged(DependencyObject d,DependencyPropertyChangedEventArgs e)
		{
			var	ctrl = (NumericBox)d;

			// Partial input such as "-" or "" makes the parse throw. The exceptions are caught
			// below, so Value keeps its last good number while typing continues.
			try
			{
				switch (ctrl.NumericStyle)
				{
				case NumericStyle.Float:
					ctrl.Value = System.Convert.ToDecimal((string)e.NewValue);
					break;
				case NumericStyle.HexNumber:
					// Base-16 Convert.ToInt64 accepts an optional 0x or 0X prefix, so "0x1A" and
					// "1A" both give 26.
					ctrl.Value = System.Convert.ToInt64((string)e.NewValue, 16);
					break;
				case NumericStyle.Integer:
					ctrl.Value = System.Convert.ToDecimal((string)e.NewValue);
					break;
				default:
					// With no recognised style, any text sets Value to zero, which is then clamped
					// like any other value.
					ctrl.Value = decimal.Zero;
					break;
				}
			}
			catch (System.FormatException)
			{
			}
			catch (System.OverflowException)
			{
			}
			catch (System.ArgumentException)
			{
			}
		}

		/// <summary>
		/// キーボードのキーを押した時に
		/// BackspaceキーとDeleteキー以外の場合はOnPreviewTextInputに入力を委譲します
		/// </summary>
		/// <param name="e">キーダウン時の引数</param>
		protected	override	void		OnPreviewKeyDown(KeyEventArgs e)
		{
			base.OnPreviewKeyDown(e);
	
			// Backspace and Delete change the text without raising PreviewTextInput. The resulting
			// text is therefore rebuilt here, and the key is swallowed if that text would be
			// invalid.
			if (e.Key == Key.Back || e.Key == Key.Delete)
			{
				var	text = "";
				if (this.SelectionLength == 0)
				{
					var	si = 0;
					var	ei = 0;
					if (e.Key == Key.Back)
					{
						// 先頭なので抜ける
						if (this.SelectionStart == 0)	return;
						// With no selection, Backspace removes the character before the caret and
						// Delete the one after it. At either end of the text there is nothing to
						// remove, so the key passes.
						si = this.SelectionStart - 1;
						ei = this.SelectionStart;
					}
					if (e.Key == Key.Delete)
					{
						// 最終なので抜ける
						if (this.SelectionStart >= this.Text.Length)	return;
						si = this.SelectionStart;
						ei = this.SelectionStart + 1;
					}
					text = this.Text.Substring(0, si) + this.Text.Substring(ei);
				}
				else
				{
					// With a selection, both keys remove the whole selected span.
					text = this.Text.Substring(0, this.SelectionStart) + this.Text.Substring(this.SelectionStart + this.SelectionLength);
				}

				// テキストが無いので抜ける
				if (string.IsNullOrEmpty(text))	return;

				// An empty result is always allowed by the return above. Otherwise, with Float and
				// text "1.25", Backspace after the "1" gives ".25". IsDec rejects that, so the key
				// is marked handled and nothing is deleted.
				switch (this.NumericStyle)
				{
				case NumericStyle.Float:
					e.Handled = !this.IsDec(text,this.Decimal);
					break;
				case NumericStyle.HexNumber:
					e.Handled = !this.IsHex(text);
					break;
				case NumericStyle.Integer:
					e.Handled = !this.IsDec(text,0);
					break;
				}
			}
		}

		/// <summary>
		/// キーボードのキーを押したり、ソフトキーボードをクリックした時
		/// </summary>
		/// <param name="e">キーダウン時の引数</param>
		protected	override	void	OnPreviewTextInput(TextCompositionEventArgs e)
		{
			base.OnPreviewTextInput(e);

			// 現在の文字列と入力された文字を結合して文字列を作成する
			var	text = this.Text.Substring(0, this.SelectionStart) + e.Text + this.Text.Substring(this.SelectionStart + this.SelectionLength);
			// テキストが無いので抜ける
			if (string.IsNullOrEmpty(text))	return;

			// The candidate is the current text with the selection replaced by the typed
			// characters. A style other than these three accepts any input.
			switch (this.NumericStyle)
			{
			case NumericStyle.Float:
				e.Handled = !this.IsDec(text,this.Decimal);
				break;
			case NumericStyle.HexNumber:
				e.Handled = !this.IsHex(text);
				break;
			case NumericStyle.Integer:
				e.Handled = !this.IsDec(text,0);
				break;
			}
		}

		/// <summary>
		/// 入力された文字が10進数表記に一致しているか
		/// </summary>
		/// <param name="text">入力された文字列</param>
		/// <param name="dec">小数点以下の桁数</param>
		/// <returns>結果</returns>
		private	bool	IsDec(string text,int dec)
		{
			// A lone sign passes so a negative number can be started from its first key. With dec
			// = 2 the pattern accepts "12", "12." and "12.34", but rejects "12.345" and ".5".
			if (text == "-" || text == "+")	return	true;
			string	pattern;
			if (dec == 0)
				pattern = @"\A[-+]?\d+\z";
			else
				pattern = @"\A[-+]?\d+\.?\d{0,"+dec.ToString()+"}\\z";

			return	System.Text.RegularExpressions.Regex.Match(text,pattern).Success;
		}

		/// <summary>
		/// 入力された文字が16進数表記に一致しているか
		/// </summary>
		/// <param name="text">入力された文字列</param>
		/// <returns>結果</returns>
		private	bool	IsHex(string text)
		{
			// The bare prefix must pass so "0x" can be typed before its digits. "0x1F" and "ff"
			// match the pattern; "1G" does not.
			if (text == "0" || text == "0x" || text == "0X")	return	true;

			var	pattern = @"\A(0x|0X)?[0-9A-Fa-f]+\z";

			return	System.Text.RegularExpressions.Regex.Match(text,pattern).Success;
		}
	}
}
