/*
 * Holds the start and end dates that bound a fiscal year.
 */
using System;

namespace Attain.Contract.Models;

public class FiscalYearSettingsModel
{
    public DateTime StartDate { get; set; }

    public DateTime EndDate { get; set; }
}
