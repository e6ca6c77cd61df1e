/*
 * Backs a password reset dialog: the e-mail text decides whether the confirm button is enabled,
 * confirm sends a reset request for that address through a model resolved from the container, and
 * the hyperlink command dismisses the dialog. Both commands expect the dialog window as the
 * command parameter and end it by setting DialogResult, true for confirm and false for the link.
 */
using MiteRia.Model.Interface;
using MiteRia.Resources.Interface;
using System;
using System.Windows;
using System.Windows.Input;
using Util.Ioc;
using Util.MVVM;
using WindowsDesktop.Windows.ViewModels.Interface;

namespace WindowsDesktop.Windows.ViewModels
{
    public class ForgotPasswordWindowViewModel : ViewModelBase, IForgotPasswordWindowViewModel
    {
        private string _emailTextBoxText;
        private bool _confirmButtonEnabled;
        private string returnedId;

        public ForgotPasswordWindowViewModel(ITranslationModel translationModel) : base(translationModel)
        {
            // Goes through the setter so the confirm button starts disabled.
            EmailTextBoxText = "";
        }

        public string EmailTextBoxText
        {
            get
            {
                return _emailTextBoxText;
            }
            set
            {
                _emailTextBoxText = value;

                // Only the empty string disables the button, so whitespace such as a single space
                // enables it; the value must not be null because Equals is called on it.
                if (_emailTextBoxText.Equals(""))
                {
                    ConfirmButtonEnabled = false;
                }
                else
                {
                    ConfirmButtonEnabled = true;
                }

                OnPropertyChanged("EmailTextBoxText");
            }
        }

        public bool ConfirmButtonEnabled
        {
            get
            {
                return _confirmButtonEnabled;
            }
            set
            {
                _confirmButtonEnabled = value;
                OnPropertyChanged("ConfirmButtonEnabled");
            }
        }

        private RelayCommand _confirmButtonClickCommand;
        public ICommand ConfirmButtonClickCommand
        {
            get
            {
                if (_confirmButtonClickCommand == null)
                {
                    _confirmButtonClickCommand = new RelayCommand(ConfirmButtonClick);
                }
                return _confirmButtonClickCommand;
            }
        }

        private RelayCommand _HyperlinkClickCommand;
        public ICommand HyperlinkClickCommand
        {
            get
            {
                if (_HyperlinkClickCommand == null)
                {
                    _HyperlinkClickCommand = new RelayCommand(HyperlinkClick);
                }
                return _HyperlinkClickCommand;
            }
        }

        private void ConfirmButtonClick(object param)
        {
            ICyvatiaModel cyvatiaModel = Ioc.Container.GetInstance<ICyvatiaModel>();

            // The reset request is issued before DialogResult is set; setting DialogResult on a
            // window shown with ShowDialog closes it.
            cyvatiaModel.PasswordReset(EmailTextBoxText);
            (param as Window).DialogResult = true;
        }

        /// <summary>
        /// Closes the dialog with a false result without sending any request.
        /// </summary>
        private void HyperlinkClick(object param)
        {

            (param as Window).DialogResult = false;
        }
    }
}
