using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Permissions;


/// <summary>
/// Assembly properties
/// </summary>
[assembly: AssemblyTitle("ggGHKarambaGHA")]
[assembly: AssemblyDescription("ZenviNia Grasshopper Nodes for Karamba")]
[assembly: AssemblyConfiguration("")]
[assembly: AssemblyCompany("ZenviNia Pty Ltd")]
[assembly: AssemblyProduct("ggGHKarambaGHA")]
[assembly: AssemblyCopyright("Copyright © 2021-2025")]
[assembly: AssemblyTrademark("ZenviNia®")]
[assembly: AssemblyCulture("")]
[assembly: AssemblyFileVersion("0.2.8.0")]
[assembly: AssemblyVersion("0.2.8.0")]
[assembly: ComVisible(false)]
