#pragma warning disable 1591

namespace VelnoZa.Droid {
	
	
	/// <summary>
	/// Class used to store compile-time constants for the application.
	/// Access to constants are by code completion with the R class, such as: R.drawable.myimage.
	/// </summary>
	[System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Android.Build.Tasks", "13.2.2.120")]
	public partial class Resource {
		
		static Resource() {
			global::Android.Runtime.ResourceIdManager.UpdateIdValues();
		}
	}
}
#pragma warning restore 1591
