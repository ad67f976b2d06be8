/*
 * Declares a view whose property-change-notifying view model can be read and replaced.
 */
using System.ComponentModel;
namespace Devart.DbForge.SqlServer.AddIn {
    public interface IAddinView {
        INotifyPropertyChanged ViewModel { get; set; }
    }
}
