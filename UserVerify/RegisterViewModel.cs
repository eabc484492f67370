/*
 * Holds the state of a license code entry form and re-validates whenever the code or the alias
 * changes. Validation strips spaces and checks the code through VerifyCode.VerifyUser. It then
 * compares the expiry date against today and sets IsValid, VerifyResult, ExpiryDate and
 * LicenseCount. Each outcome is pushed to listeners through EnterEvent, which the window turns
 * into closing and the user control forwards. EnterCommand and CloseCommand also raise EnterEvent
 * with a snapshot of the current state.
 */
using System;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace UserVerify
{
    internal class RegisterViewModel : ObservableObject
    {
        private bool _isValid;
        private DateOnly _expiryDate;
        private byte _licenseCount;

        public event EventHandler<LicenseSetting>? EnterEvent;
        public string AppName { get; set; } = string.Empty;

        private string _licenseCode = string.Empty;
        public string SavedLicenseCode { get; set; } = string.Empty;
        private string _verifyResult = "Enter code";
        private string _prompt = string.Empty;
        /// <summary>
        /// Non-empty by default, so a code can be validated before any alias is supplied; Validate
        /// does nothing while the alias is empty.
        /// </summary>
        private string _appAlias = "PLQC";
        private bool _canEnter = true;

        public RegisterViewModel()
        {
            EnterCommand = new RelayCommand(OnEnter, CanEnter);
            CloseCommand = new RelayCommand(OnClose);
        }

        /// <summary>
        /// An invalid code is first replaced by the saved one. When the two values differ, that
        /// assignment re-runs validation through the LicenseCode setter, so the event reports the
        /// state of the restored code.
        /// </summary>
        private void OnClose()
        {
            if (IsValid == false)
            {
                LicenseCode = SavedLicenseCode;
            }

            OnEnterEvent(new LicenseSetting
            {
                IsValid = IsValid,
                Key = LicenseCode,
                ExpiryDate = ExpiryDate,
                Labs = LicenseCount
            });
        }


        /// <summary>
        /// Enter is offered only after a successful validation of a code that differs from the
        /// first code stored in ValidCode, and only while IsValid is true.
        /// </summary>
        private bool CanEnter()
        {
            if (string.IsNullOrEmpty(LastCode))
                return false;
            if (string.IsNullOrEmpty(ValidCode?.Key))
                return false;
            if (LastCode.Equals(ValidCode.Key))
                return false;

            if (IsValid == false)
                return false;
            return true;
        }

        /// <summary>
        /// Each change of the flag makes EnterCommand re-query CanEnter so that bound buttons
        /// refresh.
        /// </summary>
        private bool canEnter
        {
            get => _canEnter;
            set
            {
                if (_canEnter == value)
                    return;
                _canEnter = value;
                EnterCommand.NotifyCanExecuteChanged();
            }
        }

        private void OnEnter()
        {
            OnEnterEvent(new LicenseSetting
            {
                IsValid = IsValid, Key = LicenseCode, ExpiryDate = ExpiryDate, Labs = LicenseCount
            });
            canEnter = false;
        }

        /// <summary>
        /// Only spaces are removed here, so the 17-character minimum still counts other separators;
        /// VerifyUser removes those before it checks the exact length.
        /// </summary>
        private bool Validate(string code, out DateOnly expiryDateOnly, out Byte count)
        {
            if (string.IsNullOrEmpty(code))
                code = string.Empty;

            var key = code.Replace(" ", "");

            if (key.Length < 17)
            {
                expiryDateOnly = DateOnly.MinValue;
                count = 0;
                return false;
            }

            var result = VerifyCode.VerifyUser(key, out expiryDateOnly, out count);
            if (result == true)
                canEnter = false;

            return result;
        }

        private void Validate(string code)
        {
            canEnter = false;

            // IsValid keeps its previous value when the alias is empty, because this return comes
            // before IsValid is reset.
            if (string.IsNullOrEmpty(AppAlias))
            {
                return;
            }

            IsValid = false;

            if (Validate(code, out var expiryDateOnly, out var count))
            {
                canEnter = true;
                ExpiryDate = expiryDateOnly;
                LicenseCount = count;
                LastCode = code;
                // DateOnly.MaxValue marks a code without expiry, so only earlier dates are
                // compared with today's local date.
                if (expiryDateOnly < DateOnly.MaxValue)
                {
                    
                    if (DateOnly.FromDateTime(DateTime.Now) > expiryDateOnly)
                    {
                        VerifyResult = "License has expired";
                        IsValid = false;
                        canEnter = false;
                        // The expired case raises its own event and returns, skipping the later
                        // event and the command refresh.
                        OnEnterEvent(new LicenseSetting
                        {
                            IsValid = IsValid,
                            Key = LicenseCode,
                            ExpiryDate = ExpiryDate,
                            Labs = LicenseCount
                        });
                        return;
                    }
                    else
                    {
                        VerifyResult = "License is valid but expires on " + expiryDateOnly.ToLongDateString();
                        IsValid = true;
                    }
                }
                else
                {
                    VerifyResult = "License is valid.";
                    canEnter = true;
                    IsValid = true;
                }

                var newValidCode = new LicenseSetting()
                {
                    IsValid = IsValid,
                    Key = LicenseCode,
                    ExpiryDate = ExpiryDate,
                    Labs = LicenseCount
                };
                // ValidCode keeps only the first successful result; later valid codes leave it
                // unchanged, and CanEnter compares against it.
                if (ValidCode == null)
                {
                    ValidCode = newValidCode;
                }

                // Together with the event below, a successful validation reaches listeners twice,
                // while a failed one reaches them once.
                OnEnterEvent(new LicenseSetting
                    {
                        IsValid = IsValid,
                        Key = LicenseCode,
                        ExpiryDate = ExpiryDate,
                        Labs = LicenseCount
                    }
                );
            }
            else
            {
                VerifyResult = "License is NOT valid";
                canEnter = false;
                IsValid = false;
            }

            OnEnterEvent(new LicenseSetting
            {
                IsValid = IsValid,
                Key = LicenseCode,
                ExpiryDate = ExpiryDate,
                Labs = LicenseCount
            });
            EnterCommand.NotifyCanExecuteChanged();
        }

        public IRelayCommand EnterCommand { get; set; }
        public IRelayCommand CloseCommand { get; set; }
        public LicenseSetting? ValidCode { get; set; }
        private string? LastCode { get; set; }

        public string Prompt
        {
            get => _prompt;
            set => SetProperty(ref _prompt, value);
        }

        public string AppAlias
        {
            get => _appAlias;
            set
            {
                if (SetProperty(ref _appAlias, value))
                {
                    Validate(LicenseCode);
                }
            }
        }

        public bool IsValid
        {
            get => _isValid;
            private set => SetProperty(ref _isValid, value);
        }

        public string VerifyResult
        {
            get => _verifyResult;
            private set => SetProperty(ref _verifyResult, value);
        }

        public DateOnly ExpiryDate
        {
            get => _expiryDate;
            private set => SetProperty(ref _expiryDate, value);
        }

        public byte LicenseCount
        {
            // A stored count of 31 reads as 100. The setter raises no change notification.
            get => _licenseCount == 31 ? (byte)100 : _licenseCount;
            private set => _licenseCount = value;
        }

        public string LicenseCode
        {
            get => _licenseCode;
            set
            {
                // SetProperty returns false for an unchanged value, so assigning the same code
                // does not re-validate.
                if (SetProperty(ref _licenseCode, value))
                {
                    Validate(value);
                    EnterCommand.NotifyCanExecuteChanged();
                }
            }
        }

        protected virtual void OnEnterEvent(LicenseSetting e)
        {
            EnterEvent?.Invoke(this, e);
        }
    }
}
