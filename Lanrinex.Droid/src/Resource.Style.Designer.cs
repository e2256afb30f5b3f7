#pragma warning disable 1591

namespace Lanrinex.Droid {
	
	
	[global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Android.Build.Tasks", "13.1.0.5")]
    public partial class Resource {
		
		/// <summary>
		/// Вложенный класс, который описывает в приложении ресурсы Style.
		/// </summary>
		public partial class Style {
			static Style() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}

			private Style() {
			}
		}
    }
}
#pragma warning restore 1591
