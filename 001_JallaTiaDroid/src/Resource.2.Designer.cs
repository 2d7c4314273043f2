#pragma warning disable 1591

namespace JallaTia.Droid {
	
	
	/// <summary>
	///  Contiene referencias para todos los recursos de aplicación generados.
	///   Esta clase
	///   fue generada automáticamente.
	///  </summary>
	public partial class Resource {
		
		public partial class Style {
			
			// aapt resource value: 0x7F110000
			public const int MainTheme = 2131820544;
			
			// aapt resource value: 0x7F110001
			public const int StartPage = 2131820545;
			
			static Style() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Style() {
			}
		}
	}
}
#pragma warning restore 1591
