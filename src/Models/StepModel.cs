/*
 * Observable state for one step of a multi-step process, with in-progress, success and error flags
 * that the UI can bind to. Each setter goes through SetProperty from ViewModelBase, which raises
 * change notification.
 */
using System.Runtime.CompilerServices;
using VelmeRen.ViewModels;

namespace VelmeRen.Models
{
    public class StepModel : ViewModelBase
    {
        private bool _inProgress;
        public bool InProgress
        {
            get => _inProgress;
            set => SetProperty(ref _inProgress, value);
        }

        private bool _isSuccess;
        public bool IsSuccess
        {
            get => _isSuccess;
            set => SetProperty(ref _isSuccess, value);
        }

        private bool _isError;
        public bool IsError
        {
            get => _isError;
            set => SetProperty(ref _isError, value);
        }

        /// <summary>
        /// The flags are set independently and none clears the others, so this is the way to return
        /// a step to idle before it is run again.
        /// </summary>
        public void ResetStateToDefault()
        {
            InProgress = false;
            IsSuccess = false;
            IsError = false;
        }
    }
}
