// Stand-in for DevExpress WPF (can't be had here): maps the XAML namespace MELSAVIA's MainWindow uses to the stand-in types.
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.devexpress.com/winfx/2008/xaml/docking", "DevExpress.Xpf.Docking")]
[assembly: XmlnsPrefix("http://schemas.devexpress.com/winfx/2008/xaml/docking", "dxdo")]
