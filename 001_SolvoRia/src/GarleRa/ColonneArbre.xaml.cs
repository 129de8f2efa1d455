/*
 * Code-behind of a tree column; the constructor only loads its XAML-defined content.
 */
using System.Windows;
using System.Windows.Controls;

namespace GarleRa
{
    public sealed partial class ColonneArbre
    {
        // Utiliser InitializeComponent
        public ColonneArbre()
        {
            InitializeComponent();
        }
    }
}
