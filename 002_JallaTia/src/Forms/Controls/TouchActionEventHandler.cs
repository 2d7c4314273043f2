using Xamarin.Forms;

namespace JallaTia.Forms.Controls
{
	/// <summary>
	/// Event handler für den TouchEffecte
	/// </summary>
	/// <param name="sender"></param>
	/// <param name="args"></param>
	public delegate void TouchActionEventHandler(object sender, TouchActionEventArgs args);
}
