using System;
using System.Runtime.Serialization;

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

    /// <summary>Lets the formatters at both ends of the pipe build only the types of this assembly.</summary>
    public sealed class MessageBinder : SerializationBinder
    {
        public override Type BindToType(string assemblyName, string typeName)
        {
            var assembly = typeof(MessageBinder).Assembly;
            if (assemblyName != assembly.FullName)
                throw new SerializationException(typeName);
            return assembly.GetType(typeName, true);
        }
    }
}
