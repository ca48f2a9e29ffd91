// Stands in for the shift constructors of SBChSConvBase's charset classes (not shipped), which their metaclasses' @new(Shift) call.
namespace SBChSConvBase
{
	public partial class TPlCharset
	{
		/// <summary>
		/// Shift is added to every byte the charset writes and taken from every byte it reads.
		/// </summary>
		public TPlCharset(int Shift) : base()
		{
			fShift = Shift;
		}
	}

	public partial class TPlTableCharset
	{
		public TPlTableCharset(int Shift) : base(Shift)
		{
			fTable = GetConversionTable();
			if (!IsEqualConversionTables(fTable, __Global.cNilConvTable) && fTable.BackItemsCount == 0 && fTable.Pages != null)
				GenerateBackTable();
		}
	}

	public partial class TPlMixedCharset
	{
		public TPlMixedCharset(int Shift) : this()
		{
			fShift = Shift;
		}
	}
}
