/*
 * A ComboBox whose editable text accepts only decimal text with up to 15 fractional digits, and
 * which pushes its Text binding to the source when Return is pressed. OnApplyTemplate finds the
 * template's PART_EditableTextBox and hooks OnTextBoxPreviewTextInput to it. That handler builds
 * the text a keystroke would produce and rejects the keystroke when IsDec fails.
 */
namespace	MotionStudio.Controls
{
	using	System.Windows.Controls;
	using	System.Windows.Input;

	/// <summary>
	/// コンボボックスの数値入力補助
	/// </summary>
	public class	NumericComboBox : ComboBox
	{
		/// <summary>
		/// ILmerge.exeにて通常のコンボボックスとしてEXEを作成するとコンパイルが出来ないので一時保持
		/// </summary>
		private								TextBox		editableTextBox;

		/// <summary>
		/// コンストラクター
		/// </summary>
		public			NumericComboBox()
		{
		}

		protected	override	void		OnKeyDown(KeyEventArgs e)
		{
			base.OnKeyDown(e);

			if (e.Key == Key.Return)
			{
				// Return commits the edited text to the bound source at once. The null-conditional
				// call skips boxes that have no Text binding.
				this.GetBindingExpression(TextProperty)?.UpdateSource();
			}
		}

		/// <summary>
		/// TextBox要素を取得する
		/// </summary>
		public override void	OnApplyTemplate()
		{
			base.OnApplyTemplate();
			this.editableTextBox = this.GetTemplateChild("PART_EditableTextBox") as TextBox;
			this.editableTextBox.PreviewTextInput += this.OnTextBoxPreviewTextInput;
		}

		/// <summary>
		/// TextBox要素にキー入力した時
		/// </summary>
		/// <param name="sender">送信者</param>
		/// <param name="e">引数</param>
		private	void	OnTextBoxPreviewTextInput(object sender, TextCompositionEventArgs e)
		{
			TextBox target = sender as TextBox;
			var	text = target.Text.Substring(0, target.SelectionStart) + e.Text + target.Text.Substring(target.SelectionStart + target.SelectionLength);

			// An empty result resets the text to "0" instead of being screened.
			if (string.IsNullOrEmpty(text))
			{
				target.Text = "0";
				return;
			}
			// The limit of 15 fractional digits is fixed here. For example, "-2.5" passes, and
			// "2.5.1" is rejected.
			e.Handled = !this.IsDec(text, 15);
		}

		/// <summary>
		/// 入力された文字が10進数表記に一致しているか
		/// </summary>
		/// <param name="text">入力された文字列</param>
		/// <param name="dec">小数点以下の桁数</param>
		/// <returns>結果</returns>
		private	bool	IsDec(string text, int dec)
		{
			if (text == "-" || text == "+")	return	true;
			string	pattern;
			if (dec == 0)
				pattern = @"\A[-+]?\d+\z";
			else
				pattern = @"\A[-+]?\d+\.?\d{0,"+dec.ToString()+"}\\z";

			return	System.Text.RegularExpressions.Regex.Match(text,pattern).Success;
		}
	}
}
