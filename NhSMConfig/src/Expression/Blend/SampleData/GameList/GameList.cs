using System;
using System.Windows;
using System.ComponentModel;
using System.Collections.ObjectModel;

namespace Expression.Blend.SampleData.GameList
{
//
// To significantly reduce the sample data footprint in your production application, you can set
// the DISABLE_SAMPLE_DATA conditional compilation constant and disable sample data at runtime.
//
#if DISABLE_SAMPLE_DATA
    internal class GameList { }
#else

    public class GameList : System.ComponentModel.INotifyPropertyChanged
    {
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }

        private ItemCollection _Collection = new ItemCollection();

        public GameList()
        {
            try
            {
                System.Uri resourceUri = new System.Uri("/NhSMConfig;component/SampleData/GameList/GameList.xaml", System.UriKind.Relative);
                if (System.Windows.Application.GetResourceStream(resourceUri) != null)
                    System.Windows.Application.LoadComponent(this, resourceUri);
            }
            catch (System.Exception)
            {
            }
        }

        public ItemCollection Collection
        {
            get { return this._Collection; }
        }
    }

    public class GameItem : System.ComponentModel.INotifyPropertyChanged
    {
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }

        private string _GameName = string.Empty;

        public string GameName
        {
            get
            {
                return this._GameName;
            }

            set
            {
                if (this._GameName != value)
                {
                    this._GameName = value;
                    this.OnPropertyChanged("GameName");
                }
            }
        }

        private bool _GameLinked;

        public bool GameLinked
        {
            get
            {
                return this._GameLinked;
            }

            set
            {
                if (this._GameLinked != value)
                {
                    this._GameLinked = value;
                    this.OnPropertyChanged("GameLinked");
                }
            }
        }
    }
    public class ItemCollection : ObservableCollection<GameItem>
    {
        public ItemCollection()
        {
        }
    }
#endif
}
