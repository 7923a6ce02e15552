using System.Windows;

namespace RENBERA.PDFSignerPlus.WPFHelpers
{
    /// <summary>
    /// Prostředník vazby v prostředcích okna (sloupce DataGridu, kontextové menu nejsou ve vizuálním stromu)
    /// </summary>
    public class BindingProxy<T> : Freezable
    {
        /// <summary>
        /// Being a Freezable in resources, the proxy inherits the DataContext, so Data can bind
        /// where the visual tree does not reach.
        /// </summary>
        public static readonly DependencyProperty DataProperty = DependencyProperty.Register("Data", typeof(T), typeof(BindingProxy<T>), new UIPropertyMetadata(null));

        public T Data
        {
            get { return (T)GetValue(DataProperty); }
            set { SetValue(DataProperty, value); }
        }

        /// <summary>
        /// Clones must be of the same closed generic type, which is why GetType is used and not a
        /// fixed type.
        /// </summary>
        protected override Freezable CreateInstanceCore()
        {
            return (Freezable)System.Activator.CreateInstance(GetType());
        }
    }
}
