/*
 * Offers one public static field of type iGEORGRsVerbindung shared across the process.
 */
namespace JallaTia.Data.TIM.Zeitkonto;

public class Datenbank
{
    public static iGEORGRsVerbindung Current;
}
