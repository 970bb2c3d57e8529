/*
 * Loads and adds the file notes attached to one action, exposing them as a bindable list.
 * SetAction has to be called before loading or saving, because the stored action id is both the
 * "action" filter for fetching and the target of each new note. LoadFileNotes fetches only on the
 * first call after construction or Reset, while RefreshFileNotes fetches every time. Adding a note
 * goes CreateFileNote, then SaveFileNote; a successful post closes the draft and reloads the list.
 * The LoadingFileNotes and Saving flags are raised around the network calls so the UI can show
 * progress.
 */
using Fenvirex.Api.Rest.Core.Messages.Responses;
using Fenvirex.Office.Common.Api;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;

namespace Fenvirex.Office.Common.UI.ViewModels
{
    public class FileNoteListViewModel : ViewModelBase
    {
        private readonly FenvirexApi api;
        private ObservableCollection<FileNoteViewModel> fileNotes;
        public ObservableCollection<FileNoteViewModel> FileNotes
        {
            get { return fileNotes; }
            set
            {
                if (value != fileNotes)
                {
                    this.fileNotes = value;
                    this.OnPropertyChanged("FileNotes");
                }
            }
        }

        private bool showSystemNotes;
        public bool ShowSystemNotes
        {
            get { return showSystemNotes; }
            set
            {
                if (value != showSystemNotes)
                {
                    showSystemNotes = value;
                    OnPropertyChanged("ShowSystemNotes");
                }
            }
        }

        private bool loadingFileNotes;
        public bool LoadingFileNotes
        {
            get { return loadingFileNotes; }
            set
            {
                if (value != loadingFileNotes)
                {
                    loadingFileNotes = value;
                    OnPropertyChanged("LoadingFileNotes");
                }
            }
        }

        private bool saving;
        public bool Saving
        {
            get { return saving; }
            set
            {
                if (value != saving)
                {
                    saving = value;
                    OnPropertyChanged("Saving");
                }
            }
        }

        private bool newFileNote;
        public bool NewFileNote
        {
            get { return newFileNote; }
            set
            {
                if (value != newFileNote)
                {
                    newFileNote = value;
                    OnPropertyChanged("NewFileNote");
                }
            }
        }

        private string fileNoteText;
        public string FileNoteText
        {
            get { return fileNoteText; }
            set
            {
                if (value != fileNoteText)
                {
                    fileNoteText = value;
                    OnPropertyChanged("FileNoteText");
                }
            }
        }

        public FileNoteListViewModel(FenvirexApi api)
        {
            this.api = api;
        }

        private string actionId;
        /// <summary>
        /// Only stores the id and triggers no fetch; after switching actions, LoadFileNotes does
        /// nothing unless Reset was called first.
        /// </summary>
        public void SetAction(string actionId)
        {
            this.actionId = actionId;
        }

        public void CreateFileNote()
        {
            NewFileNote = true;
            // Starts the draft empty, so ValidateNewFileNote rejects it until text is entered.
            FileNoteText = "";
        }

        public async Task SaveFileNote()
        {
            // Blank input returns without calling the API and leaves the draft open.
            bool valid = ValidateNewFileNote();
            if (valid)
            {
                await this.Save();
            }
        }

        private async Task Save()
        {
            this.Saving = true;
            var response = await api.Resources.Filenotes.CreateFilenoteAsync(this.fileNoteText, this.actionId);
            // On failure NewFileNote stays true, so the draft text remains for another attempt;
            // Saving is cleared either way.
            if (response.Success)
            {
                NewFileNote = false;
                // The reload is awaited here, so Saving stays true until the refreshed list has
                // arrived.
                await LoadFileNotesAsync();
            }
            this.Saving = false;
        }

        private bool ValidateNewFileNote()
        {
            // For example null, "" and "   " are all rejected, while " a" is accepted.
            return !string.IsNullOrEmpty(fileNoteText) &&
                !string.IsNullOrWhiteSpace(fileNoteText);
        }

        public void CancelFileNote()
        {
            this.NewFileNote = false;
        }

        /// <summary>
        /// Makes LoadFileNotes fetch once; Reset re-arms it for the next call.
        /// </summary>
        private bool initialLoad = false;
        public void Reset()
        {
            this.initialLoad = false;
        }

        public async Task LoadFileNotes()
        {
            if (!this.initialLoad)
            {
                // Set before the await, so a second call made while the first fetch is still
                // running does not start another one.
                this.initialLoad = true;
                await LoadFileNotesAsync();
            }
        }

        public async Task RefreshFileNotes()
        {
            await LoadFileNotesAsync();
        }

        private async Task LoadFileNotesAsync()
        {
            this.LoadingFileNotes = true;
            // The list reads as null while loading, and stays null if GetAll returns null.
            this.FileNotes = null;
            // Requests a single page of up to 200 notes; no further pages are fetched here.
            Dictionary<string, string> filters = new Dictionary<string, string>()
            {
                { "action", actionId },
                { "sort", "-enteredTimestamp" },
                { "pageSize", "200"}
            };

            // Hidden system notes are filtered out by the server via source=User; changing
            // ShowSystemNotes does not reload by itself, so a refresh is needed afterwards.
            if (this.ShowSystemNotes == false)
            {
                filters.Add("source", "User");
            }

            var fileNotes = await api.Resources.Filenotes.GetAll(filters);
            // Treating the result as dynamic lets each element go straight to the
            // FileNoteViewModel constructor through runtime binding.
            dynamic notes = fileNotes;
            if (notes != null)
            {
                var observable = new ObservableCollection<FileNoteViewModel>();
                foreach (dynamic note in notes)
                {
                    observable.Add(new FileNoteViewModel(note));
                }
                // Assigning a fully built collection raises a single FileNotes change instead of
                // one per added item.
                this.FileNotes = observable;
            }
            this.LoadingFileNotes = false;
        }
    }
}
