/*
 * Plain data holders for a report print request: flags for opening the designer and showing a
 * preview, a report location and record, and a DataVariables bundle of company, user and date
 * strings plus extra string maps. None of the types has any logic.
 */
using System.Collections.Generic;
using TozinProject.Models;

namespace TozinProject.Helpers;

public class PrintRequest
{
    public bool OpenDesign { get; set; }
    public bool ShowPrintPreview { get; set; }

    public string ReportLocation { get; set; }

    public DataVariables DataVariables { get; set; }

    public Report reportRecord { get; set; }
}

public class DataVariables
{
    public ReportCompanyInfo CompanyInfo { get; set; }
    public ReportUserInfo User { get; set; }
    public ReportDateTimeInfo DateTime { get; set; }
    /// <summary>
    /// Each list entry is a separate string-to-string map, so several groups of extra values can
    /// travel together; the list is null until assigned.
    /// </summary>
    public List<Dictionary<string,string>> ExtraVariables { get; set; }
}

public class ReportCompanyInfo
{
    public string Name { get; set; } 
    public string Manager { get; set; } 
    public string Address { get; set; } 
    public string Tel1 { get; set; } 
    public string Tel2 { get; set; } 
    public string Tel3 { get; set; } 
    public string EconomicCode { get; set; }
    public string Name2 { get; set; }
    public string CurrencyUnit { get; set; }
    public string Unit { get; set; }

}

public class ReportUserInfo
{
 
    public string Name { get; set; } 

}

public class ReportDateTimeInfo
{
    public string CurrentDate { get; set; } 
    public string CurrentTime { get; set; }
    public string FromDate { get; set; }  
    public string ToDate { get; set; }
    
}
