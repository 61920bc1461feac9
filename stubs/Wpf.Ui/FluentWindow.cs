// Replacement for the unserved WPF-UI library (Wpf.Ui): FluentWindow and its XAML namespace only,
// written from the callers in this repository.
using System.Windows;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.lepo.co/wpfui/2022/xaml", "Wpf.Ui.Controls")]
[assembly: XmlnsPrefix("http://schemas.lepo.co/wpfui/2022/xaml", "ui")]

namespace Wpf.Ui.Controls;

/// <summary>A plain WPF window; the library's own window chrome is not reproduced.</summary>
public class FluentWindow : Window
{
}
