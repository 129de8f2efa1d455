using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

/// <summary>Définit un élément graphique "item" dans un ListBox "pane" associé à un slider "cont".</summary>
/// <param name="paneMain">Le ListBox container pour tous les "items".</param>
/// <param name="loop">Force l'élément à contourner si l'on est arrivé à une extrêmité du container.</param>
/// <param name="horizontal">Gèrer un container horizontal ou vertical.</param>
public delegate void ListBoxChangedHandler(ListBox paneMain, bool loop, bool horizontal);
