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

		public partial class Drawable {
			public const int busb = 2131165288;
			public const int escola2 = 2131165289;
			public const int home = 2131165290;
			public const int icon = 2131165291;
		}
	}
}
#pragma warning restore 1591
