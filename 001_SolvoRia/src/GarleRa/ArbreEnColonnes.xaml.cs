using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace GarleRa
{
    /// <summary>
    /// Cet objet permet de remplir un contrôle en affichant graphiquement un arbre.
    /// </summary>
    /// <remarks></remarks>
    public partial class ArbreEnColonnes : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Called with the new column's list each time a column is added.
        /// </summary>
        public ListBoxChangedHandler? SelectionCallbackHandler;
        private IDisplayItem? Racine_à_afficher = null;

        // Utiliser InitializeComponent
        public ArbreEnColonnes()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Fournir la propriété <c>Racine_à_afficher</c>.
        /// </summary>
        /// <returns></returns>
        /// <remarks></remarks>
        public IDisplayItem? GetSelectedNode()
        {
            return Racine_à_afficher;
        }

        /// <summary>
        /// Modifier la racine affichée et reconstruire les colonnes.
        /// </summary>
        /// <param name="value"></param>
        /// <remarks></remarks>
        public void SetSelectedNode(IDisplayItem value)
        {
            // Assigning the same root again does nothing, so the columns are not rebuilt.
            if ((Racine_à_afficher != value))
            {
                Racine_à_afficher = value;
                // All columns are removed before the root's children are shown again as the first
                // column.
                columnPanel.GetColumns().Clear();
                _Ajouter_Elément_de_l_arbre(Racine_à_afficher);
            }
        }

        /// <summary>
        /// Réaction au changement de sélection d’un élément de la liste
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        /// <remarks></remarks>
        private void ListBox_Arbre_SelectionChanged(object? sender, SelectionChangedEventArgs e)
        {
            ListBox? Objet_liste = sender as ListBox;
            if ((Objet_liste == null))
            { return; }

            IDisplayItem? Source = Objet_liste.SelectedValue as IDisplayItem;
            if ((Source == null))
            { return; }

            // Read before the columns are trimmed; it decides whether a new column for the
            // selection's children is added.
            bool Doit_Ajouter = Source.GetIsExpanded();
            int Index = _Index_dans_StackPanelObservable_Colonnes(Objet_liste);
            // A list that is no longer among the columns, for example one just removed, is
            // ignored.
            if (Index < 0)
            { return; }
            // Effacer les colonnes à la droite de celle-ci
            int Nombre_à_retirer = columnPanel.GetColumns().Count - Index - 1;
            if ((Nombre_à_retirer > 0))
            {
                columnPanel.GetColumns().RemoveRange(Index + 1, Nombre_à_retirer);
            }

            // S'il y a des enfants à présenter, alors on les ajoute.
            if (Doit_Ajouter)
            {
                _Ajouter_Elément_de_l_arbre(Source);
            }

        }

        /// <summary>
        /// Mettre à jour avec les éléments d’un branchement
        /// </summary>
        /// <param name="Nouvel_élément"></param>
        /// <returns>Retourne l’index dans <c>columnPanel</c> de la colonne créée</returns>
        /// <remarks></remarks>
        private int _Ajouter_Elément_de_l_arbre(IDisplayItem Nouvel_élément)
        {
            // Ajouter une colonne.
            ColonneArbre Colonne = new();
            // A node without children is given an empty list so the column can still bind to
            // something.
            if ((Nouvel_élément.GetChildren() == null))
            {
                Nouvel_élément.SetChildren(new ThreadSafeObservableList<IDisplayItem>());
            }

            Colonne.itemsList.ItemsSource = Nouvel_élément.GetChildren();
            // The sort applies to the view of the list, not to the node's own collection.
            Colonne.itemsList.Items.SortDescriptions.Add(new SortDescription(StringResources.ResolveString(916789926), ListSortDirection.Ascending));
            int Index = columnPanel.GetColumns().AddReturningIndex(Colonne);
            // Subscribed after the column is added, so the column index lookup can find this list
            // when the event fires.
            Colonne.itemsList.SelectionChanged += ListBox_Arbre_SelectionChanged;

            if (SelectionCallbackHandler != null)
            {
                SelectionCallbackHandler(Colonne.itemsList, true, true);
            }

            return Index;
        }


        /// <summary>
        /// Retourner l’index correspondant dans <c>cette colonne</c>
        /// </summary>
        /// <param name="Liste"></param>
        /// <returns></returns>
        /// <remarks></remarks>
        private int _Index_dans_StackPanelObservable_Colonnes(ListBox? Liste)
        {
            // Returns -1 when the list is null or is not the list of any column currently shown.
            if ((Liste == null))
            {
                return -1;
            }

            for (int i = 0, loopTo = columnPanel.GetColumns().Count - 1; i <= loopTo; i++)
            {
                if (columnPanel.GetColumns()[i] is ColonneArbre Colonne)
                {
                    if (Colonne.itemsList == Liste)
                    {
                        return i;
                    }
                }
            }

            return -1; // ERREUR
        }

        /// <summary>
        /// Rafraîchit les listes des colonnes.
        /// </summary>
        /// <remarks>Utile lors du changement de traduction</remarks>
        public void RefreshColumns()
        {
            for (int i = 0, loopTo = columnPanel.GetColumns().Count - 1; i <= loopTo; i++)
            {
                if (columnPanel.GetColumns()[i] is ColonneArbre Colonne)
                {
                    Colonne.itemsList.Items.Refresh();
                }
            }
        }
    }
}
