#pragma warning disable 1591

namespace dranonix.Droid {
	
	
	/// <summary>
	/// Class containing all references to resources in 
	///             Resources folder.
	///             1.0.0.0
	///             Dotnet 13
	///             Target Api Version 33
	/// </summary>
	[global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Android.Build.Tasks", "13.1.0.5")]
	public partial class Resource {
		
		[global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Naming", "CA1707:IdentifiersShouldNotContainUnderscores", Justification="Code neeed to stay in this way.")]
		static Resource() {
			global::Android.Runtime.ResourceIdManager.UpdateIdValues();
		}
	}
}
#pragma warning restore 1591
