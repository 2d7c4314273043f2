using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace JallaTia.Data.TIM.Zeitkonto;

/// <summary>
/// Connection to the office server for the time account (implemented by GEORG_Connect.GEORG_Connect_TIM).
/// </summary>
public interface iGEORGRsVerbindung
{
    Task<List<ZeitkontoEintrag>?> GetGeorgBenutzerAnwesenheitAsync(int MitarbeiterId, DateTime Datum);

    Task<int> AddOrUpdateBenutzerAnwesenheitAsync(ZeitkontoEintrag Eintrag);
}

/// <summary>
/// Kind of a time-account entry.
/// </summary>
public enum eZeitArt
{
    Anwesendheit,
    Pause
}

/// <summary>
/// State of an employee at the attendance terminal.
/// </summary>
public enum eAktuellerStatus
{
    undefiniert,
    NichtGestartet,
    InArbeit,
    InPause,
    Ende
}
