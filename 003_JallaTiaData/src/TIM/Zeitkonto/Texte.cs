/*
 * Defines two constant status strings, one for present and one for absent.
 */
namespace JallaTia.Data.TIM.Zeitkonto;

public class Texte
{
    public const string constAnwesendText = "ANWESEND";

    public const string constAbwesendText = "ABWESEND";
}
