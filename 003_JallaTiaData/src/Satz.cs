/*
 * A struct holding four double fields, copied whenever it is assigned.
 */
namespace JallaTia.Data
{
	struct Satz
	{
		public double Wert1;
		public double Wert2;
		public double Wert3;
		public double Wert4;
	}
}
