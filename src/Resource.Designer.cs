#pragma warning disable 1591

namespace WelleMex
{
	public partial class Resource : global::_Microsoft.Android.Resource.Designer.ResourceConstant
	{
		public Resource ()
		{
		}
	}
}
#pragma warning restore 1591
