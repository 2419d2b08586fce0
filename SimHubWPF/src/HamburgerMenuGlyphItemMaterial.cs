/*
 * Extends a MahApps hamburger glyph item with a material icon kind, a position, a dynamic flag, an
 * image and a menu name. Each property setter compares the new value with the stored one and
 * raises PropertyChanged only when it actually changes, so bindings are not refreshed on redundant
 * writes. The event is raised through OnPropertyChanged, which copies the handler to a local
 * before invoking it so a concurrent unsubscribe cannot leave it null between the check and the
 * call.
 */
using System.Windows;
using System.Windows.Media;
using MahApps.Metro.Controls;
using MahApps.Metro.IconPacks;
using System;
using System.ComponentModel;

namespace SimHubWPF
{
    public class HamburgerMenuGlyphItemMaterial : HamburgerMenuGlyphItem, System.ComponentModel.INotifyPropertyChanged
    {
        public HamburgerMenuGlyphItemMaterial() { }

        #region Properties

        /// <summary>
        /// Gets or sets the IconKind.
        /// </summary>
        public PackIconMaterialKind IconKind
        {
            get => this.iconKind;
            set
            {
                if (this.iconKind == value) return;
                this.iconKind = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(this.IconKind)));
            }
        }

        public int Position
        {
            get => this.position;
            set
            {
                if (this.position == value) return;
                this.position = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(this.Position)));
            }
        }

        public bool IsDynamic
        {
            get => this.isDynamic;
            set
            {
                if (this.isDynamic == value) return;
                this.isDynamic = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(this.IsDynamic)));
            }
        }

        public ImageSource IconImage
        {
            get => this.iconImage;
            internal set
            {
                // Object.Equals is used, so images are compared by reference unless the type
                // overrides equality; the setter is internal, so only this assembly can change the
                // image.
                if (Equals(this.iconImage, value)) return;
                this.iconImage = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(this.IconImage)));
            }
        }

        public string MenuName
        {
            get => this.menuName;
            set
            {
                // Ordinal comparison means a change of letter case alone counts as a change and
                // raises the event.
                if (String.Equals(this.menuName, value, StringComparison.Ordinal)) return;
                this.menuName = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(this.MenuName)));
            }
        }
        #endregion

        #region Members

        private PackIconMaterialKind iconKind;
        private int position;
        private bool isDynamic;
        private ImageSource iconImage;
        private string menuName;

        #endregion


        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
        {
            PropertyChangedEventHandler handler = this.PropertyChanged;
            handler?.Invoke(this, eventArgs);
        }
    }
}
