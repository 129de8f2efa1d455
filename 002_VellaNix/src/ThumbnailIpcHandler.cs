/*
 * Serves two commands from a binary pipe client: command 0 reads a string resource from a named
 * file, and command 1 turns a file's image into PNG bytes. HandleCommand casts the parameter to
 * the matching message struct and dispatches it, and any other command gets a TextValue back. Both
 * handlers swallow exceptions and answer with null or a failure result instead of throwing. A
 * shutdown request is passed on to Startup.Shutdown.
 */
using System;
using System.IO;

internal sealed class ThumbnailIpcHandler : BinaryPipeServer
{
    internal ThumbnailIpcHandler(Boolean startImmediately = true, Boolean exitWhenClientLeaves = false) : base(StringResources.ResolveString(-2069681883), startImmediately, exitWhenClientLeaves, 500)
    {
    }
    
    string GetResourceText(SolvoRia.IPC.ParamètresFonction0 parameters)
    {
        try
        {
            return LoadResourceString(parameters.NomFichier, parameters.NuméroDeTexte);
        }
        catch
        {
        }
        return null;
    }
    
    SolvoRia.IPC.RetourFonction1 GetThumbnail(SolvoRia.IPC.ParamètresFonction1 parameters)
    {
        SolvoRia.IPC.RetourFonction1 result = new SolvoRia.IPC.RetourFonction1();
        try
        {
            // This first tries a bitmap at the requested width, height and icon index, and only
            // this path counts as a good-quality thumbnail. The file's icon image is the fallback.
            System.Drawing.Image image = (IconImage.ExtractBitmap(parameters.NomFichier, parameters.Largeur, parameters.Hauteur, parameters.IndexIcôneDansFichier));
            result.BonneQualitéParMiniature = (image != null);
            if (image == null)
            {
                image = (IconImage.ExtractIconImage(parameters.NomFichier));
            }
            if (image != null)
            {
                System.Byte[] imageBytes = (IconImage.ToPngBytes(image));
                // The image is disposed once its PNG bytes are taken, and only the byte array goes
                // back to the client.
                image.Dispose();
                result.OctetsImage = imageBytes;
                return result;
            }
        }
        catch
        {
        }
        // This is reached when neither extraction yields an image or when any step throws. The
        // flag is cleared again because an exception from ToPngBytes can come after it was already
        // set to true.
        result.OctetsImage = null;
        result.BonneQualitéParMiniature = false;
        return result;
    }
    
    internal override object HandleCommand(short command, object parameter)
    {
        short commandNumber = (command);
        switch (commandNumber)
        {
        case 0:
            // The casts sit outside any try block, so a parameter of the wrong type throws
            // InvalidCastException to whatever called HandleCommand.
            return GetResourceText((SolvoRia.IPC.ParamètresFonction0)parameter);
        case 1:
            return GetThumbnail((SolvoRia.IPC.ParamètresFonction1)parameter);
        }
        return new TextValue(StringResources.ResolveString(-2069681892));
    }
    
    static String LoadResourceString(String fileName, System.Int32 id)
    {
        try
        {
            // The module is loaded, read and freed again for every request. A load failure or any
            // other error yields null.
            NativeStringResource resource = (new NativeStringResource(fileName));
            String text = (resource.GetString(id));
            resource.Dispose();
            return text;
        }
        catch
        {
        }
        return null;
    }
    
    internal override void OnShutdownRequested()
    {
        Startup.Shutdown();
    }
}
