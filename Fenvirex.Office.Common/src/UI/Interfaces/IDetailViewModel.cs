/*
 * Contract for a detail view model that creates, updates or saves a record and loads a record
 * collection.
 */
using System.Threading.Tasks;

namespace Fenvirex.Office.Common.UI.Interfaces
{
    public interface IDetailViewModel
    {
        Task<bool> CreateRecord();

        Task<bool> UpdateRecord();

        Task<bool> SaveRecord();
        Task<System.Collections.ObjectModel.ObservableCollection<dynamic>> LoadRecordsAsync();
    }
}
