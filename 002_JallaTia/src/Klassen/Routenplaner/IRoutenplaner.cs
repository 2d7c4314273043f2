/*
 * Contract for computing the distance between two coordinates asynchronously, where null may stand
 * for no result.
 */
using JallaTia.Data.Datenhaltung;

using System.Threading.Tasks;

namespace JallaTia.Klassen.Routenplaner
{
    public interface IRoutenplaner
    {
		Task<double?> BerechneEntfernungAsync(Koordinate startAddress, Koordinate endAddress);
	}
}
