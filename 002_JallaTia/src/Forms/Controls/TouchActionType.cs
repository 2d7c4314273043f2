using Xamarin.Forms;

namespace JallaTia.Forms.Controls
{
	/// <summary>
	/// Type of touch for generator event
	/// </summary>
	public enum TouchActionType
	{
		/// <summary>
		/// Entered type
		/// </summary>
		Entered,

		/// <summary>
		/// Pressed type
		/// </summary>
		Pressed,

		/// <summary>
		/// Moved type
		/// </summary>
		Moved,

		/// <summary>
		/// Released type
		/// </summary>
		Released,

		/// <summary>
		/// Exited type
		/// </summary>
		Exited,

		/// <summary>
		/// Cancelled type
		/// </summary>
		Cancelled
	}
}
