#pragma warning disable 1591

namespace JallaTia.Droid {
	
	
	/// <summary>
	///  Contiene referencias para todos los recursos de aplicación generados.
	///   Esta clase
	///   fue generada automáticamente.
	///  </summary>
	public partial class Resource {
		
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
