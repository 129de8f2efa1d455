/*
 * Adds path lookup to the column tree. FindItem searches depth-first from the selected node for an
 * entry whose path matches under Matcher.EqualsIgnoreCase, and it can be limited to folders or to
 * files.
 */
#pragma warning disable 1591

namespace SolvoRia
{
    using System;

    /// <summary>
    /// Arborescence de fichiers affichée en colonnes.
    /// </summary>
    internal class ArbreDeFichiersEnColonne : GarleRa.ArbreEnColonnes
    {
        public ArbreDeFichiersEnColonne() {}
		
		internal LaunchEntry FindItem(String f, bool? isFolder) {
		    var retVal = FindItemIn(GetSelectedNode() as LaunchEntry, f, isFolder);
			return retVal;
		}
		
		private LaunchEntry FindItemIn(LaunchEntry parent, String path, bool? isFolder) {
		    if(parent.GetChildren() != null) {
		        foreach(LaunchEntry item in parent.GetChildren()) {
		            // A null isFolder accepts any entry; true accepts only entries whose expanded
		            // flag is set, and false only those without it. A matching folder is returned
		            // before its children are searched, and the first hit in child order wins.
		            var depuisCommun = isFolder == null || (isFolder.Value ? item.GetIsExpanded() : !item.GetIsExpanded());
                    var ok = depuisCommun && Matcher.EqualsIgnoreCase(item.Path, path);
                    if(item.GetIsExpanded()) {
                        if(ok) {
                            return item;
                        }
                        var r = FindItemIn(item, path, isFolder);
                        if(r != null) {
                            return r;
                        }
                        continue;
                    }
                    if(ok) {
                        return item;
                    }
                }
            }
            return null;
        }
    }
}
