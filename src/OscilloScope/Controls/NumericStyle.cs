namespace	MotionStudio.Controls
{
	/// <summary>
	/// 数值的显示格式
	/// </summary>
	public enum	NumericStyle
	{
		Float,
		HexNumber,
		Integer
	}
}
