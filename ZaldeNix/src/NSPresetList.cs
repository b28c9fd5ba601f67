/*
 * Models named presets, each backed by a settings file on disk, and an observable list of them for
 * binding. Building a preset from a path takes its display name from the file name. If that file
 * does not exist yet, it writes a minimal XML settings skeleton there. After Name is changed,
 * RenameFile moves the file to match the new name, or puts the old name back when the move cannot
 * be done.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
namespace ZaldeNix
{
    public class NSPreset
    {
        String _name;

        public String Name
        {
            get { return _name; }
            set { if (value != _name)
            _name = value; }
        }

        public String FileName
        {
            get;set;
        }

        public bool IsDefault
        {
            get; set;
        }
        public NSPreset()
        {
            Name = "";
            FileName = "";
        }

        public NSPreset(string fileName)
        {
            FileName = fileName;
            // Name drops the directory and extension, e.g. "C:/p/Rock.nsx" gives "Rock".
            Name = Path.GetFileNameWithoutExtension(fileName);
            if (File.Exists(FileName) == false)
            {
                FileStream file = File.Create(FileName);
                StreamWriter sw = new StreamWriter(file);
                sw.Write("<?xml version=\"1.0\" ?><nhBriveriaU7Settings><Settings></Settings></nhBriveriaU7Settings>\n");
                sw.Flush();
                sw.Close();
                sw.Dispose();
                file.Close();
                file.Dispose();
            }
        }

        public void RenameFile()
        {
            string directoryName = Path.GetDirectoryName(FileName);
            if (File.Exists(FileName))
            {
                // The new path stays in the same directory and always ends in .nsx, whatever the
                // old extension was; e.g. "C:/p/Old.xml" with Name "Rock" becomes "C:/p/Rock.nsx".
                string newFileName = directoryName + "/" + Name + ".nsx";
                // If a file with the target name already exists, or the name can't be a file name
                // (such as "AC/DC"), nothing is moved: the preset keeps its own file and takes back
                // the name of that file.
                if (File.Exists(newFileName) == false && Name.IndexOfAny(Path.GetInvalidFileNameChars()) < 0)
                {
                    File.Move(FileName, newFileName);
                    FileName = newFileName;
                }
                else
                {
                    Name = Path.GetFileNameWithoutExtension(FileName);
                }
            }

        }


        public override String ToString()
        {
            return Name;
        }
    }
    public class NSPresetList : ObservableCollection<NSPreset>
    {
        public NSPresetList() { }
    }
}
