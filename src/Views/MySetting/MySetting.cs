/*
 * These are plain settings holders for company details, SMS gateway access and a server
 * connection. Every property is a nullable string with a public getter and setter, so any field
 * may be absent, and the classes carry no logic of their own.
 */
using System.Text.Json;
using Newtonsoft.Json.Serialization;

namespace TozinProject.Views.MySetting
{
    public class CompanyInfo
    {
        public string? Name { get; set; }
        public string? Manager { get; set; }
        public string? Address { get; set; }
        public string? Tel1 { get; set; }
        public string? Tel2 { get; set; }
        public string? Tel3 { get; set; }
        public string? EconomicCode { get; set; }
        public string? Name2 { get; set; }

    }
    public class SmsSetting
    {
        public string? UserName { get; set; }
        public string? Password { get; set; }
        public string? FromNumber { get; set; }
        public string? ApiKey { get; set; }
        public string? ServerURL { get; set; }

    }
    public class ServerSetting
    {
        public string? ClientId { get; set; }
        public string? ServerURL { get; set; }

    }
}
