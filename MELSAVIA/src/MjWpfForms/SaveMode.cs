namespace MjWpfForms
{
	/// <summary>
	/// 저장 창이 알리는 저장 방식
	/// </summary>
	public enum SaveMode
	{
		/// <summary>
		/// Explicit numbers keep the values fixed if the enum is stored as int.
		/// </summary>
		ADDNEW = 0,
		EDIT = 1,
	}
}
