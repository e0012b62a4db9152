using System.Reflection;
using System.Resources;
using System.Windows;

[assembly: AssemblyVersion("3.5.0.0")]
