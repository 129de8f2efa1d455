using System;

namespace SolvoRia.IPC
{
    /// <summary>Command 0: a string resource of a file.</summary>
    [Serializable]
    public struct ParamètresFonction0
    {
        public string NomFichier;
        public int NuméroDeTexte;
    }

    /// <summary>Command 1: a thumbnail of a file at a size.</summary>
    [Serializable]
    public struct ParamètresFonction1
    {
        public string NomFichier;
        public int Largeur;
        public int Hauteur;
        public int IndexIcôneDansFichier;
    }

    [Serializable]
    public struct RetourFonction1
    {
        public byte[] OctetsImage;
        public bool BonneQualitéParMiniature;
    }
}
