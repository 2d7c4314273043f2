namespace JallaTia
{
    /// <summary>
    /// Positions of the master data fields in DORRENIX_Auftrag.Stammdatenfelder (as the order QR
    /// code fills them: street, city, postcode, last name, order information).
    /// </summary>
    public enum AuftragStammDatenFelder
    {
        Straße = 0,
        Ort = 1,
        Plz = 2,
        Nachname = 3,
        Auftragsinformation = 4
    }
}
