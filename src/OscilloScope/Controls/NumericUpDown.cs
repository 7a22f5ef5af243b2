/*
 * A RangeBase spin control whose Value is edited through a template text box named PART_Text.
 * Up/Down step it by SmallChange and Page Up/Page Down by LargeChange. The static constructor
 * binds those keys to four routed commands, whose static handlers call the virtual step methods.
 * After OnApplyTemplate, every text change is parsed into Value by RefreshValue, and every
 * ValueChanged writes the value back to the text. IsDec screens typed characters against the
 * Decimal digit count, and unparsable text is replaced by Minimum when focus leaves or Return is
 * pressed.
 */
#region [Using参照]
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
#endregion
namespace MotionStudio.Controls {
// 論理層
	/// <summary>
	/// 数値取り扱い
	/// </summary>
	public class NumericUpDown : RangeBase {
	// 依存プロパティの登録
		/// <summary>
		///   小数点桁数を取り扱うプロパティの登録
		/// </summary>
		public static readonly DependencyProperty DecimalProperty =
											DependencyProperty.Register("Decimal", typeof(uint), typeof(NumericUpDown),
											new FrameworkPropertyMetadata((uint)15));

	// コマンドの定義
		public static readonly RoutedCommand IncreaseSmall =
											new RoutedCommand("IncreaseSmall", typeof(NumericUpDown));
		public static readonly RoutedCommand DecreaseSmall =
											new RoutedCommand("DecreaseSmall", typeof(NumericUpDown));
		public static readonly RoutedCommand IncreaseLarge =
											new RoutedCommand("IncreaseLarge", typeof(NumericUpDown));
		public static readonly RoutedCommand DecreaseLarge =
											new RoutedCommand("DecreaseLarge", typeof(NumericUpDown));
		/// <summary>
		/// スタティックコンストラクター
		/// </summary>
		static NumericUpDown()
		{
			// このカスタムコントロールのクラス型を取得
			var type = typeof(NumericUpDown);
			// デフォルトスタイルキーの上書き
			FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(NumericUpDown),
										new FrameworkPropertyMetadata(typeof(NumericUpDown)));

			// このカスタムコントロールに対してコマンドのイベントハンドラの登録（小さく↑）
			CommandManager.RegisterClassCommandBinding(type,
										new CommandBinding(IncreaseSmall, OnIncreaseSmallCommand));
			// Class-level command and input bindings apply to every NumericUpDown instance without
			// per-instance setup.
			CommandManager.RegisterClassInputBinding(type, new InputBinding(IncreaseSmall, new KeyGesture(Key.Up)));

			// このカスタムコントロールに対してコマンドのイベントハンドラの登録（小さく↓）
			CommandManager.RegisterClassCommandBinding(type,
										new CommandBinding(DecreaseSmall, OnDecreaseSmallCommand));
			CommandManager.RegisterClassInputBinding(type,new InputBinding(DecreaseSmall,new KeyGesture(Key.Down)));

			// このカスタムコントロールに対してコマンドのイベントハンドラの登録（大きく↑）
			CommandManager.RegisterClassCommandBinding(type,
										new CommandBinding(IncreaseLarge, OnIncreaseLargeCommand));
			// Key.Prior and Key.Next are the Page Up and Page Down keys.
			CommandManager.RegisterClassInputBinding(type, new InputBinding(IncreaseLarge, new KeyGesture(Key.Prior)));

			// このカスタムコントロールに対してコマンドのイベントハンドラの登録（大きく↓）
			CommandManager.RegisterClassCommandBinding(type,
										new CommandBinding(DecreaseLarge, OnDecreaseLargeCommand));
			CommandManager.RegisterClassInputBinding(type, new InputBinding(DecreaseLarge, new KeyGesture(Key.Next)));

			// ハンドラ登録
			EventManager.RegisterClassHandler(typeof(NumericUpDown), GotFocusEvent, new RoutedEventHandler(OnGotFocus));
		}

		/// <summary>
		/// 表示テンプレート
		/// </summary>
		private TextBox tb;

		// コンストラクター
		public NumericUpDown()
		{
		}

		// テンプレートのテキストボックスを取得してイベントを登録する
		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();

			// The handlers hooked here keep tb and Value synchronised. Until the template is
			// applied, Value changes do not reach any text.
			tb = this.GetTemplateChild("PART_Text") as TextBox;

			tb.PreviewTextInput += OnTextBoxPreviewTextInput;
			
			tb.TextChanged += OnTextChanged;

			tb.KeyDown += Tb_KeyDown;
			
			tb.LostFocus += OnTextBoxLostFocus;

			ValueChanged += OnTextValueChanged;
		}

		// 値の更新
		private bool RefreshValue()
		{
			var work = 0.0;
			// Returns false only when the text is not a double. A parsed number that differs from
			// Value is stored, and RangeBase coerces it into Minimum..Maximum. So with Maximum 10,
			// typing "12" stores 10 and the text is rewritten to "10".
			if (double.TryParse(tb.Text, out work))
			{
				if (Value != work)
				{
					Value = work;
					if (work > Maximum || work < Minimum)
						tb.Text = Value.ToString();
				}

				return	true;
			}

			return	false;
		}
		

		/// <summary>
		///   数値テキストボックスからフォーカスが外れるときの処理
		/// </summary>
		/// <param name="sender">送信元</param>
		/// <param name="e">イベント引数</param>
		private void OnTextBoxLostFocus(object sender, RoutedEventArgs e)
		{
			// Unparsable text such as "" or "-" is replaced by Minimum. The TextChanged handler
			// then parses that into Value.
			if (!RefreshValue())
				tb.Text = Minimum.ToString();
		}

		private void Tb_KeyDown(object sender, KeyEventArgs e)
		{
			// Return performs the same commit as losing focus.
			if (e.Key == Key.Return)
				if (!RefreshValue())
					tb.Text = Minimum.ToString();
		}

		/// <summary>
		/// キーの値をチェックする
		/// </summary>
		/// <param name="sender">送信元</param>
		/// <param name="e">イベント引数</param>
		private void OnTextBoxPreviewTextInput(object sender, TextCompositionEventArgs e)
		{
			var tb = sender as TextBox;
			var text = "";
			// When the whole text is selected, the typed characters replace it entirely. Otherwise
			// the selection is spliced out and replaced; for example, "12" with the caret at 1 and
			// "5" typed gives "152". An empty box falls to the else branch and uses the typed text
			// alone.
			if (tb.Text.Length > tb.SelectionLength)
			{
				if (tb.SelectionStart > tb.Text.Length)
					text = tb.Text + e.Text;
				else
				{
					text = tb.Text.Substring(0, tb.SelectionStart) + e.Text + tb.Text.Substring(tb.SelectionStart + tb.SelectionLength);
					if (string.IsNullOrEmpty(text))
					{
						tb.Text = "0";
						return;
					}
				}
			}
			else
				text = e.Text;

			// Setting Handled discards the keystroke, so text that IsDec rejects never reaches the
			// box.
			e.Handled = !IsDec(text);
		}
		/// <summary>
		/// 数値テキストボックスを変更した時
		/// </summary>
		/// <param name="sender">送信元</param>
		/// <param name="e">イベント引数</param>
		private void OnTextChanged(object sender, TextChangedEventArgs e)
		{
			RefreshValue();
		}

		/// <summary>
		/// 数値を変更した時
		/// </summary>
		/// <param name="sender">送信元</param>
		/// <param name="e">イベント引数</param>
		private void OnTextValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
		{
			// Writing the text raises TextChanged, which calls RefreshValue. The parsed number
			// normally equals Value, so the exchange stops there.
			tb.Text = e.NewValue.ToString();
		}

		/// <summary>
		/// 入力された文字が10進数表記に一致しているか
		/// </summary>
		/// <param name="text">入力された文字列</param>
		/// <returns>結果</returns>
		private bool IsDec(string text)
		{
			if (text == "-" || text == "+")	return	true;
			string	pattern;
			// Decimal is read on every call, so a change takes effect from the next keystroke.
			// With the default of 15, "3.141" is accepted and a 16th fractional digit is not.
			if (Decimal == 0)
				pattern = @"\A[-+]?\d+\z";
			else
				pattern = @"\A[-+]?\d+\.?\d{0,"+Decimal.ToString()+"}\\z";

			return	System.Text.RegularExpressions.Regex.Match(text,pattern).Success;
		}

		/// <summary>
		/// コントロールに割り当てられたフォーカスをテキストボックスに移動する
		/// </summary>
		/// <param name="sender">送信元</param>
		/// <param name="e">イベント引数</param>
		private static void	OnGotFocus(object sender, RoutedEventArgs e)
		{
			var	ctrl = (NumericUpDown)sender;
			// Comparing OriginalSource with ctrl limits this to focus landing on the control
			// itself. Focus events bubbling up from tb therefore do not re-enter. Before the
			// template is applied, tb is null and focus stays on the control.
			if	(!e.Handled && ctrl.tb != null && e.OriginalSource == ctrl)
			{
				ctrl.tb.Focus();
				e.Handled = true;
			}
		}

		/// <summary>
		/// 指定した小数点桁数を取り扱うプロパティの取得と設定を行う
		/// </summary>
		[Bindable(true)]
		[Category("Behavior")]
		public uint Decimal
		{
			get	{	return	(uint)GetValue(DecimalProperty);	}
			set	{	SetValue(DecimalProperty,value);	}
		}

		/// <summary>
		/// 値を下げる
		/// </summary>
		/// <param name="sender">送信元</param>
		/// <param name="e">イベント引数</param>
		private static void	OnDecreaseLargeCommand(object sender, ExecutedRoutedEventArgs e)
		{
			// The class-wide command handlers are static, so each casts the sender back to the
			// instance and delegates to the overridable step method.
			var	ctrl = sender as NumericUpDown;
			if	(ctrl == null)	return;
			ctrl.OnDecreaseLarge();
		}

		/// <summary>
		/// 値を上げる
		/// </summary>
		/// <param name="sender">送信元</param>
		/// <param name="e">イベント引数</param>
		private static void	OnIncreaseLargeCommand(object sender, ExecutedRoutedEventArgs e)
		{
			var	ctrl = sender as NumericUpDown;
			if	(ctrl == null)	return;
			ctrl.OnIncreaseLarge();
		}

		/// <summary>
		/// 値を下げる
		/// </summary>
		/// <param name="sender">送信元</param>
		/// <param name="e">イベント引数</param>
		private static void	OnDecreaseSmallCommand(object sender, ExecutedRoutedEventArgs e)
		{
			var	ctrl = sender as NumericUpDown;
			if	(ctrl == null)	return;
			ctrl.OnDecreaseSmall();
		}

		/// <summary>
		/// 値を上げる
		/// </summary>
		/// <param name="sender">送信元</param>
		/// <param name="e">イベント引数</param>
		private static void	OnIncreaseSmallCommand(object sender, ExecutedRoutedEventArgs e)
		{
			var	ctrl = sender as NumericUpDown;
			if	(ctrl == null)	return;
			ctrl.OnIncreaseSmall();
		}

		/// <summary>
		/// 値を上げる
		/// </summary>
		protected virtual void	OnIncreaseSmall()
		{
			// RangeBase coercion caps the sum at Maximum. For example, Value 9.5 with SmallChange
			// 1 and Maximum 10 gives 10.
			Value += SmallChange;
		}

		/// <summary>
		/// 値を下げる
		/// </summary>
		protected virtual void	OnDecreaseSmall()
		{
			// Clamped explicitly: with Minimum 0, Value 0.3 and SmallChange 1, this gives Max(0,
			// Min(Maximum, -0.7)) = 0.
			Value = Math.Max(Minimum, Math.Min(Maximum, Value - SmallChange));
		}

		/// <summary>
		/// 値を上げる
		/// </summary>
		protected virtual void	OnIncreaseLarge()
		{
			// As with the small step, RangeBase coercion keeps the result at or below Maximum.
			Value += LargeChange;
		}

		/// <summary>
		/// 値を下げる
		/// </summary>
		protected virtual void	OnDecreaseLarge()
		{
			// Same clamp as the small decrease, using LargeChange as the step.
			Value = Math.Max(Minimum, Math.Min(Maximum, Value - LargeChange));
		}
	}
}
