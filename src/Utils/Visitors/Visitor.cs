namespace WPFToothSelectionControlv2.Utils.Visitors
{
	/// <summary>
	/// Labels a tooth in one dental notation.
	/// </summary>
	public interface Visitor
	{
		void Visit(ToothControl tc);
	}
}
