/*
 * Runs card terminal operations (payment, refund, day closing, short and full reports, receipt
 * copy) through a native library reached via IUUcsApi, and rewrites the terminal port in its
 * config file. Each terminal operation loads the library, creates a session handle with
 * eftp_create, then calls eftp_do in a loop: it sends a request, then sends empty messages to read
 * the terminal's replies until a final print line arrives, a reply ends the operation, or a call
 * fails or times out. The handle is then destroyed, the library freed and the working directory
 * restored. Login fills the shared _terminalId, and the shared _pvSelf holds the newest handle. A
 * one-second timer and the _locked flag make Payment and Refund wait after an earlier operation's
 * last print line. A UcsForm on its own thread shows progress, and receipt lines gathered from
 * print replies go back to the caller or to its printCheck callback, with Yes/No retry buttons
 * when printing fails.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Ucs.Windows.Resources;
using PilotNt;
using System.Timers;
using System.Windows.Forms;
using System.Threading;

namespace Ucs
{
    /// <summary>
    /// One instance keeps the terminal id, the current session handle and the lock timer across
    /// calls, so its operations share that state.
    /// </summary>
    public class UcsService : IUcsService
    {
        /// <summary>
        /// Every Load, eftp_create, eftp_do, eftp_destroy and Free call goes through this one
        /// wrapper.
        /// </summary>
        private readonly IUUcsApi _ucsApi;
        /// <summary>
        /// Set by a successful Login from the login reply. While it is empty, Payment and the other
        /// operations log in before doing anything else.
        /// </summary>
        private string _terminalId;
        /// <summary>
        /// Handle string returned by eftp_create. It is overwritten on every load, and Destroy and
        /// the request methods always use the newest value. Destroy does not clear it, so once it
        /// is set, later operations skip the login check on it.
        /// </summary>
        private string _pvSelf;
        /// <summary>
        /// Fires every 1000 ms. It is started after an operation's last print line or authorization
        /// reply, and by the wait loops in Payment and Refund.
        /// </summary>
        private System.Timers.Timer _timer;
        /// <summary>
        /// Number of ticks counted since the timer last started. TimerOnElapsed resets it to zero
        /// when it unlocks.
        /// </summary>
        private int _secondsLeft;
        /// <summary>
        /// Set on each tick while the count is below ten and cleared when the count reaches ten.
        /// Payment and Refund poll it before they start.
        /// </summary>
        private bool _locked;
        private string _appWorkingDir;

        /// <summary>
        /// The timer is created stopped and is started only by the operation methods. The culture
        /// is applied before any form thread exists, so those threads take the default UI culture
        /// set here.
        /// </summary>
        public UcsService()
        {
            _ucsApi = new UUcsApi();
            ApplyCulture();
            _timer = new System.Timers.Timer(1000);

            _timer.Elapsed += TimerOnElapsed;
            // The library calls change the process working directory, so the directory the
            // service starts in is kept here to restore it after each session.
            _appWorkingDir = Directory.GetCurrentDirectory();
        }

        /// <summary>
        /// Makes Russian the default UI culture for new threads when the current culture's language
        /// is in the list, so the forms' resource strings come out in Russian. Any other language
        /// leaves the default unchanged.
        /// </summary>
        private void ApplyCulture()
        {
            // Two-letter language codes that switch the UI to Russian. "iv" is what the invariant
            // culture reports as its two-letter name, so the invariant culture is switched as
            // well.
            var changedCultures = new List<string>
            {
                "ru",
                "be",
                "az",
                "hy",
                "kk",
                "iv",
                "ky",
                "tt",
                "uz",
                "uk"
            };

            // Only the language part of the culture is compared, so any regional variant of a
            // listed language matches.
            var cultureName = CultureInfo.CurrentCulture.TwoLetterISOLanguageName;
            if (changedCultures.Any(t => t == cultureName))
            {
                // DefaultThreadCurrentUICulture applies to threads that have not set their own UI
                // culture. That covers the form and helper threads started later in this class.
                CultureInfo.DefaultThreadCurrentUICulture = new CultureInfo("ru");
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread for each tick. When started from zero, ticks one to ten
        /// raise the count to 10 and keep _locked true, and the eleventh tick sees 10, stops the
        /// timer and unlocks, about eleven seconds after the start. Until the first tick, _locked
        /// is still false.
        /// </summary>
        private void TimerOnElapsed(object sender, ElapsedEventArgs e)
        {
            // The count resets here, so a timer started again begins a full count.
            if (_secondsLeft >= 10)
            {
                _timer.Stop();
                _secondsLeft = 0;
                _locked = false;
            }
            else
            {
                _secondsLeft++;
                _locked = true;
            }
        }

        /// <summary>
        /// Performs a sale for money given in hundredths. It waits out the lock, shows the form,
        /// logs in if needed, exchanges messages until the last print line, then prints the
        /// gathered receipt through printCheck and returns the RRN with the print result.
        /// </summary>
        [STAThread]
        public async Task<UcsResult<PaymentResult>> Payment(int money, Func<string, Task<CheckPrintingResult>> printCheck)
        {
            // Polls every 500 ms until the lock clears. If the timer was stopped while _locked was
            // still true, it is started again, because only the timer clears the flag.
            if (_locked)
            {
                while (_locked)
                {
                    if (!_timer.Enabled)
                    {
                        _timer.Start();
                    }
                    await Task.Delay(500).ConfigureAwait(false);
                }
            }
            var operationCancelled = false;

            // The form is created and shown for this call only. Cancel closes it, but the terminal
            // exchange goes on.
            var form = new UcsForm();
            form.CancelButtonClicked += (sender, args) => CloseForm(form);
            form.DisableAllButtons();


            // Cancel stays disabled while the terminal is busy. It is enabled again only on the
            // paths that end with the form left open.
            new Thread(new ThreadStart(() => form.SetButtonEnabled(UcsForm.UcsFormButton.Cancel, false))).Start();
            // ShowDialog blocks this separate thread until the form closes, and the using then
            // disposes the form. The method itself carries on without waiting for the form.
            new Thread(new ThreadStart(() =>
                {
                    Application.EnableVisualStyles();
                    using (form)
                        form.ShowDialog();
                })).Start();
            // ShowMessageOnForm drops the text if the form has not finished loading yet.
            ShowMessageOnForm(form, UcsResource.starting_payment);

            // A login runs only when the handle or terminal id is missing. A failed login returns
            // its reply data and error code and leaves the form open with Cancel enabled.
            if (string.IsNullOrWhiteSpace(_pvSelf) || string.IsNullOrWhiteSpace(_terminalId))
            {
                var loginResult = await Login().ConfigureAwait(false);
                if (!loginResult.Success)
                {
                    new Thread(new ThreadStart(() => form.SetButtonEnabled(UcsForm.UcsFormButton.Cancel, true))).Start();
                    ShowMessageOnForm(form, UcsResource.terminal_authorization_error);
                    return new UcsResult<PaymentResult>
                    {
                        Success = false,
                        Data = loginResult.Data,
                        ErrorCode = loginResult.ErrorCode
                    };
                }
            }

            // Pads the amount to twelve digits, so 1500 becomes "000000001500".
            var sumOfOperation = money.ToString("D12");
            var message = UcsMessage.CreateMessage(UcsOperationType.Payment, _terminalId, "0C", sumOfOperation);

            // The first exchange waits up to 10 s. It moves to 30 s once the terminal accepts the
            // request, and back to 10 s between print lines.
            var timeout = 10;
            var rrn = "";
            UcsMessage response = null;
            var check = "";
            var responseCode = "";
            // Loading the library changes the working directory. Every exit path below restores it
            // from _appWorkingDir.
            _ucsApi.Load(@"C:\UCS\BIN");
            _pvSelf = _ucsApi.eftp_create(@"micromgl.cfg");
            // The pattern binds each reply to result, and the loop ends when a call fails or times
            // out. A break on the last print line also ends it.
            while ((await MakePaymentRequest(message, timeout).ConfigureAwait(false)) is var result && result.Success && !operationCancelled)
            {
                response = UcsMessage.ParseMessage(result.Data);
                // The terminal accepted the request. From here on, empty messages are sent to read
                // the next replies, and the amount is shown in whole units, so 1500 shows as 15.
                if (response.OperationType == UcsOperationType.InitialResponseOK)
                {
                    ShowMessageOnForm(form, UcsResource.card_pending);
                    ShowTitleOnForm(form, $"Оплата {money * 0.01} руб.");
                    ShowTitleOnForm(form, string.Format(UcsResource.payment_sum, (money * 0.01)));
                    message = string.Empty;
                    await Task.Delay(3000).ConfigureAwait(false);
                    timeout = 30;
                    continue;
                }

                // The first character of a print line's data is a flag: '0' means more lines
                // follow and '1' marks the last. The hexadecimal DataLength counts that flag, so
                // one is taken off. For example, a length of "0A" copies the 9 characters after
                // the flag.
                if (response.OperationType == UcsOperationType.PrintLine)
                {
                    timeout = 10;
                    if (response.Data[0] == '0')
                    {
                        check += "\n" + response.Data.Substring(1, int.Parse(response.DataLength, NumberStyles.HexNumber) - 1);
                    }

                    if (response.Data[0] == '1')
                    {
                        check += "\n" + response.Data.Substring(1, int.Parse(response.DataLength, NumberStyles.HexNumber) - 1);
                        // Starting the timer here makes the next Payment or Refund wait about
                        // eleven seconds.
                        if (!_timer.Enabled)
                        {
                            _timer.Start();
                        }
                        break;
                    }
                    continue;
                }

                timeout = 30;
                // Keeps the RRN and response code for the result. The code "00" is the only one
                // the later success check accepts. The loop goes on to read the receipt lines.
                if (response.OperationType == UcsOperationType.AuthorizationResponse)
                {
                    var ucsresponseMessage = new UcsAuthorisationResponse(result.Data);
                    rrn = ucsresponseMessage.UniqueReferenceNumber;
                    responseCode = ucsresponseMessage.ResponseCode;
                    if (responseCode != "00")
                        ShowTitleOnForm(form, UcsResource.processing_response);
                    ShowMessageOnForm(form, string.Format(UcsResource.answer_received, responseCode));
                    if (!_timer.Enabled)
                    {
                        _timer.Start();
                    }
                    await Task.Delay(3000).ConfigureAwait(false);
                    continue;
                }
                // The terminal rejected the request. The session is closed and a failure is
                // returned, with a resource message when the terminal sent no text.
                if (response.OperationType == UcsOperationType.InitialResponseErrorParsingRequest)
                {
                    ShowTitleOnForm(form, UcsResource.terminal_response);
                    ShowMessageOnForm(form, response.Data);
                    new Thread(new ThreadStart(() => form.SetButtonEnabled(UcsForm.UcsFormButton.Cancel, true))).Start();
                    Destroy();
                    Directory.SetCurrentDirectory(_appWorkingDir);
                    return GetUcsResult(false, string.IsNullOrWhiteSpace(response.Data) ? UcsResource.error_run_operation_again : response.Data, new PaymentResult { Rrn = rrn, PrintCheckResult = null });
                }
                // The session is closed and a login is run, then a new session is created. The
                // message is left as it is, so the sale request is sent again only if no
                // InitialResponseOK has emptied it yet. After a failed login the loop continues
                // without a new session.
                if (response.OperationType == UcsOperationType.InitialResponseRequiresLoginFirst)
                {
                    ShowMessageOnForm(form, UcsResource.please_wait);
                    await Task.Delay(3000).ConfigureAwait(false);
                    Destroy();
                    var loginResult = await Login().ConfigureAwait(false);
                    if (!loginResult.Success)
                    {
                        ShowMessageOnForm(form, string.Format(UcsResource.terminal_authorization_error_with_data, response.Data));
                        continue;
                    }
                    _ucsApi.Load(@"C:\UCS\BIN");
                    _pvSelf = _ucsApi.eftp_create(@"micromgl.cfg");
                    continue;
                }
                else
                ProcessTemporaryResponse(response, form);
            }
            // The session is closed before any printing, so printCheck never runs while the
            // library is loaded.
            _ucsApi.eftp_destroy(_pvSelf);
            _ucsApi.Free();
            Directory.SetCurrentDirectory(_appWorkingDir);

            // A sale counts as approved only when receipt text arrived and the response code is
            // "00".
            if (!string.IsNullOrWhiteSpace(check) && responseCode == "00")
            {
                ShowMessageOnForm(form, UcsResource.success);
                await Task.Delay(1000).ConfigureAwait(false);
                //печатаем чек
                CheckPrintingResult printCheckResult;
                // An exception from the callback is turned into a failed print result, so printing
                // never ends the method with an exception.
                try
                {
                    printCheckResult = await printCheck(check).ConfigureAwait(false);
                }
                catch
                {
                    printCheckResult = new CheckPrintingResult
                    {
                        CheckPrintingSuccess = false,
                        CheckPrintingData = null,
                    };
                }
                // When printing fails, Cancel is swapped for Yes and No, and the method returns
                // success at once. The form stays open and its handlers retry printing or close it
                // later.
                if (!printCheckResult.CheckPrintingSuccess)
                {
                    form.SetButtonVisible(UcsForm.UcsFormButton.Cancel, false);
                    form.SetButtonVisible(UcsForm.UcsFormButton.Yes, true);
                    form.SetButtonVisible(UcsForm.UcsFormButton.No, true);
                    ShowTitleOnForm(form, UcsResource.operation_completed_successfully);
                    ShowMessageOnForm(form, UcsResource.error_while_printing_check);
                    // The handlers keep to this operation's handle, not the shared one, which an
                    // operation started since may be using.
                    var handle = _pvSelf;
                    // Yes disables both buttons, prints again, and either enables them again for
                    // another try or closes the form.
                    form.YesButtonClicked += async (sender, args) =>
                    {
                        new Thread(new ThreadStart(() =>
                        {
                            form.SetButtonEnabled(UcsForm.UcsFormButton.Yes, false);
                            form.SetButtonEnabled(UcsForm.UcsFormButton.No, false);
                        })).Start();

                        CheckPrintingResult printingResult;
                        try
                        {
                            printingResult = await printCheck(check).ConfigureAwait(false);
                        }
                        catch
                        {
                            printingResult = new CheckPrintingResult
                            {
                                CheckPrintingSuccess = false,
                                CheckPrintingData = null,
                            };
                        }
                        if (!printingResult.CheckPrintingSuccess)
                        {
                            new Thread(new ThreadStart(() =>
                            {
                                form.SetButtonEnabled(UcsForm.UcsFormButton.Yes, true);
                                form.SetButtonEnabled(UcsForm.UcsFormButton.No, true);
                            })).Start();
                        }
                        else
                        {
                            CloseForm(form);
                            _ucsApi.eftp_destroy(handle);
                        }
                    };
                    form.NoButtonClicked += (sender, args) =>
                    {
                        CloseForm(form);
                    };
                    // The session is freed before returning, and the retry handlers only print and
                    // destroy this operation's handle again, so the terminal is not needed for them.
                    Destroy();
                    return GetUcsResult(true, response?.Data, new PaymentResult { Rrn = rrn, PrintCheckResult = printCheckResult });
                }
                // The success text stays on screen for 2 s before the form closes.
                await Task.Delay(2000).ConfigureAwait(false);
                CloseForm(form);
                Destroy();
                return GetUcsResult(true, response?.Data, new PaymentResult { Rrn = rrn, PrintCheckResult = printCheckResult });
            }

            // Reached when the code is not "00" or no receipt arrived. If receipt text did arrive,
            // it is still printed, and the result reports failure.
            ShowMessageOnForm(form, string.Format(UcsResource.error_with_response_code, responseCode));
            if (!string.IsNullOrWhiteSpace(check))
            {
                await Task.Delay(1000).ConfigureAwait(false);
                //печатаем чек
                CheckPrintingResult printCheckResult;
                try
                {
                    printCheckResult = await printCheck(check).ConfigureAwait(false);
                }
                catch
                {
                    printCheckResult = new CheckPrintingResult
                    {
                        CheckPrintingSuccess = false,
                        CheckPrintingData = null
                    };
                }
                // The same retry flow as on the approved path, except that No here also destroys
                // this operation's handle.
                if (!printCheckResult.CheckPrintingSuccess)
                {
                    form.SetButtonVisible(UcsForm.UcsFormButton.Cancel, false);
                    form.SetButtonVisible(UcsForm.UcsFormButton.Yes, true);
                    form.SetButtonVisible(UcsForm.UcsFormButton.No, true);
                    ShowMessageOnForm(form, UcsResource.error_while_printing_check);
                    var handle = _pvSelf;
                    form.YesButtonClicked += async (sender, args) =>
                    {
                        new Thread(new ThreadStart(() =>
                        {
                            form.SetButtonEnabled(UcsForm.UcsFormButton.Yes, false);
                            form.SetButtonEnabled(UcsForm.UcsFormButton.No, false);
                        })).Start();

                        CheckPrintingResult result;
                        try
                        {
                            result = await printCheck(check).ConfigureAwait(false);
                        }
                        catch
                        {
                            result = new CheckPrintingResult
                            {
                                CheckPrintingSuccess = false,
                                CheckPrintingData = null,
                            };
                        }
                        if (!result.CheckPrintingSuccess)
                        {
                            new Thread(new ThreadStart(() =>
                            {
                                form.SetButtonEnabled(UcsForm.UcsFormButton.Yes, true);
                                form.SetButtonEnabled(UcsForm.UcsFormButton.No, true);
                            })).Start();
                        }
                        else
                        {
                            CloseForm(form);
                            _ucsApi.eftp_destroy(handle);
                        }
                    };
                    form.NoButtonClicked += (sender, args) =>
                    {
                        CloseForm(form);
                        _ucsApi.eftp_destroy(handle);
                    };
                    Destroy();
                    return GetUcsResult(false, response?.Data, new PaymentResult { Rrn = rrn, PrintCheckResult = printCheckResult });
                }
                await Task.Delay(2000).ConfigureAwait(false);
                CloseForm(form);
                Destroy();
                return GetUcsResult(false, response?.Data, new PaymentResult { Rrn = rrn, PrintCheckResult = printCheckResult });
            }

            // Nothing to print: Cancel is enabled so the user can close the form, which shows the
            // error code. The result carries a failed print result.
            new Thread(new ThreadStart(() => form.SetButtonEnabled(UcsForm.UcsFormButton.Cancel, true))).Start();
            Destroy();
            return GetUcsResult(false, response?.Data, new PaymentResult { Rrn = rrn, PrintCheckResult = new CheckPrintingResult { CheckPrintingSuccess = false, CheckPrintingData = null } });
        }

        /// <summary>
        /// Each message is set from a new thread. Two calls made close together are not guaranteed
        /// to land in order, so the later text may not be the one left showing.
        /// </summary>
        private void ShowMessageOnForm(UcsForm form, string message)
        {
            if (form.WasLoaded)
            {
                new Thread(() => form.SetMessage(message)).Start();
            }
        }

        /// <summary>
        /// Follows the same rules as ShowMessageOnForm: nothing happens before the form has loaded,
        /// and each title is set from its own thread.
        /// </summary>
        private void ShowTitleOnForm(UcsForm form, string title)
        {
            if (form.WasLoaded)
            {
                new Thread(() => form.SetTitle(title)).Start();
            }
        }

        /// <summary>
        /// Invoke runs Close on the form's own thread and waits for it. The ShowDialog call on that
        /// thread then returns, and the form is disposed.
        /// </summary>
        private void CloseForm(UcsForm form)
        {
            if (form.WasLoaded)
            {
                form?.Invoke(new Action(() => form?.Close()));
            }
        }

        /// <summary>
        /// Sends the day-totals command and gathers the printed lines. The text is returned as the
        /// result when any arrived, and the response code is not checked.
        /// </summary>
        [STAThread]
        public async Task<UcsResult<string>> CloseDay()
        {
            var form = new UcsForm();
            form.DisableAllButtons();
            form.CancelButtonClicked += (sender, args) => CloseForm(form);

            new Thread(() =>
            {
                Application.EnableVisualStyles();
                using (form)
                    form.ShowDialog();
            }).Start();
            ShowMessageOnForm(form, UcsResource.result_checking);
            if (string.IsNullOrWhiteSpace(_pvSelf) || string.IsNullOrWhiteSpace(_terminalId))
            {
                var loginResult = await Login().ConfigureAwait(false);
                if (!loginResult.Success)
                {
                    new Thread(() => form.SetButtonEnabled(UcsForm.UcsFormButton.Cancel, true)).Start();
                    ShowMessageOnForm(form, UcsResource.terminal_authorization_error);
                    return GetUcsResult(false, loginResult.Data, string.Empty);
                }
            }
            // The command is kept so it can be sent again after a new login.
            var command = UcsMessage.CreateMessage(UcsOperationType.FinalizeDayTotalsRequest, _terminalId, "00", "");
            var message = command;
            var timeout = 30;
            UcsMessage response = null;
            var check = "";
            _ucsApi.Load(@"C:\UCS\BIN");
            _pvSelf = _ucsApi.eftp_create(@"micromgl.cfg");
            // Unlike Payment, the loop ends only on the last print line, a rejected request or a
            // failed or timed-out call.
            while ((await MakeRequest(message, timeout).ConfigureAwait(false)) is var result && result.Success)
            {
                // Only the first request carries the command, and the first after a new login.
                // Every other call sends an empty message to read the next reply.
                message = string.Empty;
                response = UcsMessage.ParseMessage(result.Data);
                // Print lines are handled as in Payment: '0' adds a line and '1' adds the last
                // line, starts the lock timer and ends the loop.
                if (response.OperationType == UcsOperationType.PrintLine)
                {
                    timeout = 10;
                    if (response.Data[0] == '0')
                    {
                        check += "\n" + response.Data.Substring(1, int.Parse(response.DataLength, NumberStyles.HexNumber) - 1);
                    }

                    if (response.Data[0] == '1')
                    {
                        check += "\n" + response.Data.Substring(1, int.Parse(response.DataLength, NumberStyles.HexNumber) - 1);

                        if (!_timer.Enabled)
                        {
                            _timer.Start();
                        }
                        break;
                    }
                    continue;
                }

                // A rejected request ends the operation with an empty result, and the form stays
                // open with Cancel enabled.
                if (response.OperationType == UcsOperationType.InitialResponseErrorParsingRequest)
                {
                    ShowTitleOnForm(form, UcsResource.terminal_response);
                    ShowMessageOnForm(form, response.Data);
                    new Thread(() => form.SetButtonEnabled(UcsForm.UcsFormButton.Cancel, true)).Start();
                    Destroy();
                    return GetUcsResult(false, response?.Data, string.Empty);
                }
                // After a new login the command is sent again, because the session it was sent on
                // has been closed.
                if (response.OperationType == UcsOperationType.InitialResponseRequiresLoginFirst)
                {
                    ShowMessageOnForm(form, UcsResource.please_wait);
                    await Task.Delay(3000).ConfigureAwait(false);
                    Destroy();
                    var loginResult = await Login().ConfigureAwait(false);
                    if (!loginResult.Success)
                    {
                        ShowMessageOnForm(form, string.Format(UcsResource.terminal_authorization_error_with_data, response.Data));
                        continue;
                    }
                    _ucsApi.Load(@"C:\UCS\BIN");
                    _pvSelf = _ucsApi.eftp_create(@"micromgl.cfg");
                    message = command;
                    continue;
                }

                // Any other reply resets the wait to 30 s and is shown on the form.
                timeout = 30;
                ProcessTemporaryResponse(response, form);
            }
            // The loop has ended. The session is closed and the working directory restored before
            // the result is shown.
            _ucsApi.eftp_destroy(_pvSelf);
            _ucsApi.Free();
            Directory.SetCurrentDirectory(_appWorkingDir);

            ShowMessageOnForm(form, UcsResource.result_checking_complete);
            await Task.Delay(2000).ConfigureAwait(false);
            // Success depends only on whether any receipt text was gathered. A timeout with no
            // lines returns failure with an empty string.
            if (!string.IsNullOrWhiteSpace(check))
            {
                CloseForm(form);
                Destroy();
                return GetUcsResult(true, response?.Data, check);
            }
            CloseForm(form);
            Destroy();
            return GetUcsResult(false, response?.Data, string.Empty);
        }

        /// <summary>
        /// Has the same flow as CloseDay, but sends the report request with the data "2". Any
        /// gathered lines are returned as the report text.
        /// </summary>
        [STAThread]
        public async Task<UcsResult<string>> ShortReport()
        {
            var form = new UcsForm();
            form.DisableAllButtons();
            form.CancelButtonClicked += (sender, args) => CloseForm(form);

            new Thread(() =>
            {
                Application.EnableVisualStyles();
                using (form)
                    form.ShowDialog();
            }).Start();
            ShowMessageOnForm(form, UcsResource.short_report);
            if (string.IsNullOrWhiteSpace(_pvSelf) || string.IsNullOrWhiteSpace(_terminalId))
            {
                var loginResult = await Login().ConfigureAwait(false);
                if (!loginResult.Success)
                {
                    new Thread(() => form.SetButtonEnabled(UcsForm.UcsFormButton.Cancel, true)).Start();
                    ShowMessageOnForm(form, UcsResource.terminal_authorization_error);
                    return GetUcsResult(false, loginResult.Data, string.Empty);
                }
            }
            // The request is kept so it can be sent again after a new login.
            var command = UcsMessage.CreateMessage(UcsOperationType.GetReport, _terminalId, "01", "2");
            var message = command;
            var timeout = 30;
            UcsMessage response = null;
            var check = "";
            _ucsApi.Load(@"C:\UCS\BIN");
            _pvSelf = _ucsApi.eftp_create(@"micromgl.cfg");
            // The loop ends on the last print line, a rejected request or a failed or timed-out
            // call.
            while ((await MakeRequest(message, timeout).ConfigureAwait(false)) is var result && result.Success)
            {
                message = string.Empty;
                response = UcsMessage.ParseMessage(result.Data);
                if (response.OperationType == UcsOperationType.PrintLine)
                {
                    timeout = 10;
                    if (response.Data[0] == '0')
                    {
                        check += "\n" + response.Data.Substring(1, int.Parse(response.DataLength, NumberStyles.HexNumber) - 1);
                    }

                    if (response.Data[0] == '1')
                    {
                        check += "\n" + response.Data.Substring(1, int.Parse(response.DataLength, NumberStyles.HexNumber) - 1);

                        if (!_timer.Enabled)
                        {
                            _timer.Start();
                        }
                        break;
                    }
                    continue;
                }

                // A rejected request returns failure and leaves the form open with Cancel enabled.
                if (response.OperationType == UcsOperationType.InitialResponseErrorParsingRequest)
                {
                    ShowTitleOnForm(form, UcsResource.terminal_response);
                    ShowMessageOnForm(form, response.Data);
                    new Thread(() => form.SetButtonEnabled(UcsForm.UcsFormButton.Cancel, true)).Start();
                    Destroy();
                    return GetUcsResult(false, response?.Data, string.Empty);
                }
                // A new login and a new session, after which the report request is sent again.
                if (response.OperationType == UcsOperationType.InitialResponseRequiresLoginFirst)
                {
                    ShowMessageOnForm(form, UcsResource.please_wait);
                    await Task.Delay(3000).ConfigureAwait(false);
                    Destroy();
                    var loginResult = await Login().ConfigureAwait(false);
                    if (!loginResult.Success)
                    {
                        ShowMessageOnForm(form, string.Format(UcsResource.terminal_authorization_error_with_data, response.Data));
                        continue;
                    }
                    _ucsApi.Load(@"C:\UCS\BIN");
                    _pvSelf = _ucsApi.eftp_create(@"micromgl.cfg");
                    message = command;
                    continue;
                }

                timeout = 30;
                ProcessTemporaryResponse(response, form);
            }
            // The success text is shown even when no lines arrived. The returned Success flag is
            // what tells the two cases apart.
            _ucsApi.eftp_destroy(_pvSelf);
            _ucsApi.Free();
            Directory.SetCurrentDirectory(_appWorkingDir);
            ShowMessageOnForm(form, UcsResource.success);
            await Task.Delay(2000).ConfigureAwait(false);
            if (!string.IsNullOrWhiteSpace(check))
            {
                CloseForm(form);
                Destroy();
                return GetUcsResult(true, response?.Data, check);
            }

            CloseForm(form);
            Destroy();
            return GetUcsResult(false, response?.Data, string.Empty);
        }

        /// <summary>
        /// Has the same flow as ShortReport, but the report request carries the data "3".
        /// </summary>
        [STAThread]
        public async Task<UcsResult<string>> FullReport()
        {
            var form = new UcsForm();
            form.DisableAllButtons();
            form.CancelButtonClicked += (sender, args) => CloseForm(form);

            new Thread(() =>
            {
                Application.EnableVisualStyles();
                using (form)
                    form.ShowDialog();
            }).Start();
            ShowMessageOnForm(form, UcsResource.full_report);
            if (string.IsNullOrWhiteSpace(_pvSelf) || string.IsNullOrWhiteSpace(_terminalId))
            {
                var loginResult = await Login().ConfigureAwait(false);
                if (!loginResult.Success)
                {
                    new Thread(() => form.SetButtonEnabled(UcsForm.UcsFormButton.Cancel, true)).Start();
                    ShowMessageOnForm(form, UcsResource.terminal_authorization_error);
                    return GetUcsResult(false, loginResult.Data, string.Empty);
                }
            }

            // The request is kept for resending after a new login.
            var command = UcsMessage.CreateMessage(UcsOperationType.GetReport, _terminalId, "01", "3");
            var message = command;
            var timeout = 30;
            UcsMessage response = null;
            var check = "";
            _ucsApi.Load(@"C:\UCS\BIN");
            _pvSelf = _ucsApi.eftp_create(@"micromgl.cfg");
            // Replies are read until the last print line, a rejected request or a failed call.
            while ((await MakeRequest(message, timeout).ConfigureAwait(false)) is var result && result.Success)
            {
                message = string.Empty;
                response = UcsMessage.ParseMessage(result.Data);
                if (response.OperationType == UcsOperationType.PrintLine)
                {
                    timeout = 10;
                    if (response.Data[0] == '0')
                    {
                        check += "\n" + response.Data.Substring(1, int.Parse(response.DataLength, NumberStyles.HexNumber) - 1);
                    }

                    if (response.Data[0] == '1')
                    {
                        check += "\n" + response.Data.Substring(1, int.Parse(response.DataLength, NumberStyles.HexNumber) - 1);

                        if (!_timer.Enabled)
                        {
                            _timer.Start();
                        }
                        break;
                    }
                    continue;
                }

                // A rejected request returns failure and leaves the form open.
                if (response.OperationType == UcsOperationType.InitialResponseErrorParsingRequest)
                {
                    ShowTitleOnForm(form, UcsResource.terminal_response);
                    ShowMessageOnForm(form, response.Data);
                    new Thread(() => form.SetButtonEnabled(UcsForm.UcsFormButton.Cancel, true)).Start();
                    Destroy();
                    return GetUcsResult(false, response?.Data, string.Empty);
                }
                // Logs in again, opens a new session and resends the request.
                if (response.OperationType == UcsOperationType.InitialResponseRequiresLoginFirst)
                {
                    ShowMessageOnForm(form, UcsResource.please_wait);
                    await Task.Delay(3000).ConfigureAwait(false);
                    Destroy();
                    var loginResult = await Login().ConfigureAwait(false);
                    if (!loginResult.Success)
                    {
                        ShowMessageOnForm(form, string.Format(UcsResource.terminal_authorization_error_with_data, response.Data));
                        continue;
                    }
                    _ucsApi.Load(@"C:\UCS\BIN");
                    _pvSelf = _ucsApi.eftp_create(@"micromgl.cfg");
                    message = command;
                    continue;
                }

                timeout = 30;
                ProcessTemporaryResponse(response, form);
            }
            // The session is closed before the wait, so the terminal is free during the closing
            // delay.
            _ucsApi.eftp_destroy(_pvSelf);
            _ucsApi.Free();
            Directory.SetCurrentDirectory(_appWorkingDir);
            ShowMessageOnForm(form, UcsResource.success);
            await Task.Delay(2000).ConfigureAwait(false);
            // Success means at least one print line was gathered.
            if (!string.IsNullOrWhiteSpace(check))
            {
                CloseForm(form);
                Destroy();
                return GetUcsResult(true, response?.Data, check);
            }
            CloseForm(form);
            Destroy();
            return GetUcsResult(false, response?.Data, string.Empty);
        }

        /// <summary>
        /// Asks the terminal for a transaction's receipt, with the same flow as the report methods.
        /// </summary>
        public async Task<UcsResult<string>> CheckCopy(string checkNumber)
        {
            var form = new UcsForm();
            form.DisableAllButtons();
            form.CancelButtonClicked += (sender, args) => CloseForm(form);

            new Thread(() =>
            {
                Application.EnableVisualStyles();
                using (form)
                    form.ShowDialog();
            }).Start();
            ShowMessageOnForm(form, UcsResource.check_copy);
            if (string.IsNullOrWhiteSpace(_pvSelf) || string.IsNullOrWhiteSpace(_terminalId))
            {
                var loginResult = await Login().ConfigureAwait(false);
                if (!loginResult.Success)
                {
                    new Thread(() => form.SetButtonEnabled(UcsForm.UcsFormButton.Cancel, true)).Start();
                    ShowMessageOnForm(form, UcsResource.terminal_authorization_error);
                    return GetUcsResult(false, loginResult.Data, string.Empty);
                }
            }

            // The receipt number is appended after eight zeros exactly as given. Its length is not
            // checked or padded here.
            var command = UcsMessage.CreateMessage(UcsOperationType.GetTransactionDetails, _terminalId, "0C", "00000000" + checkNumber);
            var message = command;
            var timeout = 30;
            UcsMessage response = null;
            var check = "";
            _ucsApi.Load(@"C:\UCS\BIN");
            _pvSelf = _ucsApi.eftp_create(@"micromgl.cfg");
            // Replies are read until the last print line, a rejected request or a failed call.
            while ((await MakeRequest(message, timeout).ConfigureAwait(false)) is var result && result.Success)
            {
                message = string.Empty;
                response = UcsMessage.ParseMessage(result.Data);
                if (response.OperationType == UcsOperationType.PrintLine)
                {
                    timeout = 10;
                    if (response.Data[0] == '0')
                    {
                        check += "\n" + response.Data.Substring(1, int.Parse(response.DataLength, NumberStyles.HexNumber) - 1);
                    }

                    if (response.Data[0] == '1')
                    {
                        check += "\n" + response.Data.Substring(1, int.Parse(response.DataLength, NumberStyles.HexNumber) - 1);

                        if (!_timer.Enabled)
                        {
                            _timer.Start();
                        }
                        break;
                    }
                    continue;
                }

                // A rejected request returns failure and leaves the form open.
                if (response.OperationType == UcsOperationType.InitialResponseErrorParsingRequest)
                {
                    ShowTitleOnForm(form, UcsResource.terminal_response);
                    ShowMessageOnForm(form, response.Data);
                    new Thread(() => form.SetButtonEnabled(UcsForm.UcsFormButton.Cancel, true)).Start();
                    Destroy();
                    return GetUcsResult(false, response?.Data, string.Empty);
                }
                // Logs in again, opens a new session and resends the request.
                if (response.OperationType == UcsOperationType.InitialResponseRequiresLoginFirst)
                {
                    ShowMessageOnForm(form, UcsResource.please_wait);
                    await Task.Delay(3000).ConfigureAwait(false);
                    Destroy();
                    var loginResult = await Login().ConfigureAwait(false);
                    if (!loginResult.Success)
                    {
                        ShowMessageOnForm(form, string.Format(UcsResource.terminal_authorization_error_with_data, response.Data));
                        continue;
                    }
                    _ucsApi.Load(@"C:\UCS\BIN");
                    _pvSelf = _ucsApi.eftp_create(@"micromgl.cfg");
                    message = command;
                    continue;
                }

                timeout = 30;
                ProcessTemporaryResponse(response, form);
            }
            // The session is closed before the result is shown.
            _ucsApi.eftp_destroy(_pvSelf);
            _ucsApi.Free();
            Directory.SetCurrentDirectory(_appWorkingDir);
            ShowMessageOnForm(form, UcsResource.success);
            await Task.Delay(2000).ConfigureAwait(false);
            // The gathered receipt lines are the result, and an empty gathering means failure.
            if (!string.IsNullOrWhiteSpace(check))
            {
                CloseForm(form);
                Destroy();
                return GetUcsResult(true, response?.Data, check);
            }
            CloseForm(form);
            Destroy();
            return GetUcsResult(false, response?.Data, string.Empty);
        }

        /// <summary>
        /// Refunds moneyForRefund out of an earlier sale of allMoney, both in hundredths. A whole
        /// refund with a known RRN is sent as a reversal, and any other refund as a credit. The
        /// gathered receipt is printed through printCheck.
        /// </summary>
        [STAThread]
        public async Task<UcsResult<PaymentResult>> Refund(int allMoney, Func<string, Task<CheckPrintingResult>> printCheck, string rrn, int moneyForRefund = 0)
        {
            // Polls every 500 ms until the lock clears, as Payment does.
            if (_locked)
            {
                while (_locked)
                {
                    if (!_timer.Enabled)
                    {
                        _timer.Start();
                    }
                    await Task.Delay(500).ConfigureAwait(false);
                }
            }

            var form = new UcsForm();
            form.CancelButtonClicked += (sender, args) => CloseForm(form);
            form.DisableAllButtons();


            new Thread(() =>
            {
                Application.EnableVisualStyles();
                using (form)
                    form.ShowDialog();
            }).Start();
            new Thread(new ThreadStart(() => form.SetButtonEnabled(UcsForm.UcsFormButton.Cancel, false))).Start();
            // A refund amount of zero, the default, refunds the whole sale.
            if (moneyForRefund == 0)
                moneyForRefund = allMoney;
            // For a sale of 5000 with 2000 refunded, 3000 remains. A whole refund leaves 0.
            var moneyAfterRefund = allMoney - moneyForRefund;
            // A failed login still returns the RRN given by the caller inside the result.
            if (string.IsNullOrWhiteSpace(_pvSelf) || string.IsNullOrWhiteSpace(_terminalId))
            {
                var loginResult = await Login().ConfigureAwait(false);
                if (!loginResult.Success)
                {
                    new Thread(new ThreadStart(() => form.SetButtonEnabled(UcsForm.UcsFormButton.Cancel, true))).Start();
                    ShowMessageOnForm(form, UcsResource.terminal_authorization_error);
                    return new UcsResult<PaymentResult>
                    {
                        Success = false,
                        Data = loginResult.Data,
                        ErrorCode = loginResult.ErrorCode,
                        Result = new PaymentResult
                        {
                            Rrn = rrn,
                            PrintCheckResult = null
                        }
                    };
                }
            }
            // With 3000 remaining this is "000000005000000000003000". A whole refund gives only
            // the twelve-digit sale amount.
            var sumOfOperation = allMoney.ToString("D12") + (moneyAfterRefund > 0 ? moneyAfterRefund.ToString("D12") : string.Empty);

            var timeout = 10;
            UcsMessage response = null;
            var check = "";
            var message = "";
            var responseCode = "";

            // The title shows the refund amount in whole units, so 2000 shows as 20.
            ShowTitleOnForm(form, string.Format(UcsResource.refund_of, moneyForRefund * 0.01));

            // A partial refund, or a refund without an RRN, is sent as a credit for the refund
            // amount alone. A whole refund with an RRN is sent as a reversal carrying the RRN and
            // the amounts, with "24" when an amount remains and "18" otherwise.
            if (moneyForRefund != allMoney || string.IsNullOrWhiteSpace(rrn))
                message = UcsMessage.CreateMessage(UcsOperationType.Credit, _terminalId, "0C", moneyForRefund.ToString("D12"));
            else
                message = UcsMessage.CreateMessage(UcsOperationType.ReversalOfSale, _terminalId, moneyAfterRefund > 0 ? "24" : "18", rrn + sumOfOperation);

            _ucsApi.Load(@"C:\UCS\BIN");
            _pvSelf = _ucsApi.eftp_create(@"micromgl.cfg");
            while ((await MakeRequest(message, timeout).ConfigureAwait(false)) is var result && result.Success)
            {
                response = UcsMessage.ParseMessage(result.Data);

                // The request was accepted, so the loop now reads replies with empty messages.
                // Unlike Payment, nothing is shown and there is no pause.
                if (response.OperationType == UcsOperationType.InitialResponseOK)
                {
                    message = string.Empty;
                    timeout = 30;
                    continue;
                }

                // Print lines are handled as in Payment. The last one starts the lock timer and
                // ends the loop.
                if (response.OperationType == UcsOperationType.PrintLine)
                {
                    timeout = 10;
                    if (response.Data[0] == '0')
                    {
                        check += "\n" + response.Data.Substring(1, int.Parse(response.DataLength, NumberStyles.HexNumber) - 1);
                    }

                    if (response.Data[0] == '1')
                    {
                        check += "\n" + response.Data.Substring(1, int.Parse(response.DataLength, NumberStyles.HexNumber) - 1);
                        if (!_timer.Enabled)
                        {
                            _timer.Start();
                        }
                        break;
                    }
                    continue;
                }

                timeout = 30;
                // Replaces the caller's RRN with the one in the reply and keeps the response code.
                // An AlphaOperationType of "9" shows a warning for 5 s before the loop goes on.
                if (response.OperationType == UcsOperationType.AuthorizationResponse)
                {
                    var ucsresponseMessage = new UcsAuthorisationResponse(result.Data);
                    if (ucsresponseMessage.AlphaOperationType == "9")
                    {
                        ShowTitleOnForm(form, UcsResource.operation_has_been_deleted_on_terminal_only);
                        ShowMessageOnForm(form, UcsResource.call_voice_auth);
                        await Task.Delay(5000).ConfigureAwait(false);
                    }
                    rrn = ucsresponseMessage.UniqueReferenceNumber;
                    responseCode = ucsresponseMessage.ResponseCode;
                    if (!_timer.Enabled)
                    {
                        _timer.Start();
                    }
                    continue;
                }
                // The terminal did not find the sale. The session is restarted without a new
                // login, and the refund is sent again as a credit for the refund amount.
                if (response.OperationType == UcsOperationType.InitialResponseNoPreviousTransactionWithThisNumber)
                {
                    _ucsApi.eftp_destroy(_pvSelf);
                    _ucsApi.Free();
                    Directory.SetCurrentDirectory(_appWorkingDir);
                    await Task.Delay(3000).ConfigureAwait(false);
                    _ucsApi.Load(@"C:\UCS\BIN");
                    _pvSelf = _ucsApi.eftp_create(@"micromgl.cfg");
                    message = UcsMessage.CreateMessage(UcsOperationType.Credit, _terminalId, "0C", moneyForRefund.ToString("D12"));
                    continue;
                }
                // A rejected request ends the refund with failure and leaves the form open with
                // Cancel enabled.
                if (response.OperationType == UcsOperationType.InitialResponseErrorParsingRequest)
                {
                    ShowTitleOnForm(form, UcsResource.terminal_response);
                    ShowMessageOnForm(form, response.Data);
                    Destroy();
                    new Thread(() => form.SetButtonEnabled(UcsForm.UcsFormButton.Cancel, true)).Start();
                    return GetUcsResult(false, string.IsNullOrWhiteSpace(response.Data) ? UcsResource.error_run_operation_again : response.Data, new PaymentResult { Rrn = rrn, PrintCheckResult = null });
                }
                // After a new login the message is not reset, so it is resent only if no accepted
                // reply has emptied it yet.
                if (response.OperationType == UcsOperationType.InitialResponseRequiresLoginFirst)
                {
                    ShowMessageOnForm(form, UcsResource.please_wait);
                    await Task.Delay(3000).ConfigureAwait(false);
                    Destroy();
                    var loginResult = await Login().ConfigureAwait(false);
                    if (!loginResult.Success)
                    {
                        ShowMessageOnForm(form, string.Format(UcsResource.terminal_authorization_error_with_data, response.Data));
                        continue;
                    }
                    _ucsApi.Load(@"C:\UCS\BIN");
                    _pvSelf = _ucsApi.eftp_create(@"micromgl.cfg");
                    continue;
                }

                // Other replies are shown on the form without waiting.
                ProcessTemporaryResponse(response, form);
            }
            // The session is closed before any printing.
            _ucsApi.eftp_destroy(_pvSelf);
            _ucsApi.Free();
            Directory.SetCurrentDirectory(_appWorkingDir);

            // Approved only when receipt text arrived and the response code is "00".
            if (!string.IsNullOrWhiteSpace(check) && responseCode == "00")
            {
                ShowMessageOnForm(form, UcsResource.success);
                await Task.Delay(2000).ConfigureAwait(false);
                //печатаем чек
                CheckPrintingResult printCheckResult;
                try
                {
                    printCheckResult = await printCheck(check).ConfigureAwait(false);
                }
                catch
                {
                    printCheckResult = new CheckPrintingResult
                    {
                        CheckPrintingSuccess = false,
                        CheckPrintingData = null
                    };
                }
                // When printing fails, Yes and No replace Cancel and the method returns success at
                // once, leaving the form open for retries.
                if (!printCheckResult.CheckPrintingSuccess)
                {
                    form.SetButtonVisible(UcsForm.UcsFormButton.Cancel, false);
                    form.SetButtonVisible(UcsForm.UcsFormButton.Yes, true);
                    form.SetButtonVisible(UcsForm.UcsFormButton.No, true);
                    ShowTitleOnForm(form, UcsResource.operation_completed_successfully);
                    ShowMessageOnForm(form, UcsResource.error_while_printing_check);
                    var handle = _pvSelf;
                    // Yes disables both buttons, prints again, and either enables them again or
                    // closes the form and destroys this operation's handle.
                    form.YesButtonClicked += async (sender, args) =>
                    {
                        new Thread(() => form.SetButtonEnabled(UcsForm.UcsFormButton.Yes, false)).Start();
                        new Thread(() => form.SetButtonEnabled(UcsForm.UcsFormButton.No, false)).Start();

                        CheckPrintingResult result;
                        try
                        {
                            result = await printCheck(check).ConfigureAwait(false);
                        }
                        catch
                        {
                            result = new CheckPrintingResult
                            {
                                CheckPrintingSuccess = false,
                                CheckPrintingData = null,
                            };
                        }
                        if (!result.CheckPrintingSuccess)
                        {
                            new Thread(() =>
                            {
                                form.SetButtonEnabled(UcsForm.UcsFormButton.Yes, true);
                                form.SetButtonEnabled(UcsForm.UcsFormButton.No, true);
                            }).Start();
                        }
                        else
                        {
                            CloseForm(form);
                            _ucsApi.eftp_destroy(handle);
                        }
                    };
                    // Here No only closes the form.
                    form.NoButtonClicked += (sender, args) =>
                    {
                        CloseForm(form);
                    };
                    Destroy();
                    return GetUcsResult(true, response?.Data, new PaymentResult { Rrn = rrn, PrintCheckResult = printCheckResult });
                }
                // Unlike Payment, the form closes at once after a successful print, because the 2
                // s pause came before printing.
                CloseForm(form);
                Destroy();
                return GetUcsResult(true, response?.Data, new PaymentResult { Rrn = rrn, PrintCheckResult = printCheckResult });
            }

            // Not approved, but some receipt text arrived, so it is printed and the result reports
            // failure.
            if (!string.IsNullOrWhiteSpace(check))
            {
                await Task.Delay(1000).ConfigureAwait(false);
                //печатаем чек
                CheckPrintingResult printCheckResult;
                try
                {
                    printCheckResult = await printCheck(check).ConfigureAwait(false);
                }
                catch
                {
                    printCheckResult = new CheckPrintingResult
                    {
                        CheckPrintingSuccess = false,
                        CheckPrintingData = null,
                    };
                }
                // The same Yes/No retry flow as on the approved path.
                if (!printCheckResult.CheckPrintingSuccess)
                {
                    form.SetButtonVisible(UcsForm.UcsFormButton.Cancel, false);
                    form.SetButtonVisible(UcsForm.UcsFormButton.Yes, true);
                    form.SetButtonVisible(UcsForm.UcsFormButton.No, true);
                    ShowMessageOnForm(form, UcsResource.error_while_printing_check);
                    var handle = _pvSelf;
                    form.YesButtonClicked += async (sender, args) =>
                    {
                        new Thread(() => form.SetButtonEnabled(UcsForm.UcsFormButton.Yes, false)).Start();
                        new Thread(() => form.SetButtonEnabled(UcsForm.UcsFormButton.No, false)).Start();

                        CheckPrintingResult result;
                        try
                        {
                            result = await printCheck(check).ConfigureAwait(false);
                        }
                        catch
                        {
                            result = new CheckPrintingResult
                            {
                                CheckPrintingSuccess = false,
                                CheckPrintingData = null
                            };
                        }
                        if (!result.CheckPrintingSuccess)
                        {
                            new Thread(() =>
                            {
                                form.SetButtonEnabled(UcsForm.UcsFormButton.Yes, true);
                                form.SetButtonEnabled(UcsForm.UcsFormButton.No, true);
                            }).Start();
                        }
                        else
                        {
                            CloseForm(form);
                            _ucsApi.eftp_destroy(handle);
                        }
                    };
                    form.NoButtonClicked += (sender, args) =>
                    {
                        CloseForm(form);
                        // Here No also destroys this operation's handle. Destroy has already run
                        // before the return below, so the handle is destroyed twice on this path.
                        _ucsApi.eftp_destroy(handle);
                    };
                    Destroy();
                    return GetUcsResult(false, response?.Data, new PaymentResult { Rrn = rrn, PrintCheckResult = printCheckResult });
                }
                // The error state stays visible for 2 s before the form closes.
                await Task.Delay(2000).ConfigureAwait(false);
                CloseForm(form);
                Destroy();
                return GetUcsResult(false, response?.Data, new PaymentResult { Rrn = rrn, PrintCheckResult = printCheckResult });
            }

            // With nothing to print, the form is closed rather than left open with Cancel.
            CloseForm(form);
            Destroy();
            return GetUcsResult(false, response?.Data, new PaymentResult { Rrn = rrn, PrintCheckResult = new CheckPrintingResult { CheckPrintingSuccess = false, CheckPrintingData = null } });
        }

        /// <summary>
        /// Rewrites the port in the config file on a worker task. The text from the first "COM" up
        /// to the next ":" is replaced, so with port 5, "COM3:9600" becomes "COM5:9600". ErrorCode
        /// is UnknownError in every result, so callers can rely only on Success.
        /// </summary>
        public Task<UcsResult> SetConfiguration(int comPort)
        {
            return Task.Factory.StartNew(() =>
            {
                try
                {
                    var configuration = File.ReadAllText(@"C:\UCS\micromgl.cfg");
                    // When the file contains no "COM", IndexOf returns -1 and the Substring below
                    // throws. The catch turns that into a failure.
                    var indexOfCom = configuration.IndexOf("COM");
                    var substringIndexOfCom = configuration.Substring(indexOfCom).IndexOf(":");
                    // A "COM" with no ":" after it leaves the file unchanged and returns failure.
                    if (substringIndexOfCom < 0)
                        return new UcsResult { Success = false, Data = string.Empty, ErrorCode = UcsError.UnknownError };
                    configuration = configuration.Substring(0, indexOfCom) + $"COM{comPort}" +
                                    configuration.Substring(indexOfCom + substringIndexOfCom);
                    // Everything before "COM" and everything from the ":" on is kept as it was.
                    File.WriteAllText(@"C:\UCS\micromgl.cfg", configuration);
                }
                catch (Exception)
                {
                    return new UcsResult { Success = false, Data = string.Empty, ErrorCode = UcsError.UnknownError };
                }

                return new UcsResult { Success = true, Data = string.Empty, ErrorCode = UcsError.UnknownError };
            });
        }

        /// <summary>
        /// Ends whichever session _pvSelf names now, frees the library and restores the working
        /// directory. It is called on each way out of an operation, sometimes after the session was
        /// already destroyed.
        /// </summary>
        private void Destroy()
        {
            _ucsApi.eftp_destroy(_pvSelf);
            _ucsApi.Free();
            Directory.SetCurrentDirectory(_appWorkingDir);
        }

        /// <summary>
        /// Runs one eftp_do exchange on a worker task and gives it timeout seconds. Success
        /// requires the call to return "0". The reply text from the ref parameter goes into Data in
        /// every case.
        /// </summary>
        private async Task<UcsResult> MakeRequest(string message, int timeout)
        {
            // Logs in only when there is no handle. The terminal id is not checked here, unlike
            // MakePaymentRequest.
            if (string.IsNullOrWhiteSpace(_pvSelf))
            {
                var loginResult = await Login().ConfigureAwait(false);
                if (!loginResult.Success)
                {
                    return new UcsResult { Success = false, Data = loginResult.Data, ErrorCode = UcsError.UnknownError };
                }
            }

            var result = "";
            var tokenSource = new System.Threading.CancellationTokenSource();
            var token = tokenSource.Token;
            // The result variable is captured by the lambda, so the reply written through ref can
            // be read after the task ends.
            var task = Task.Factory.StartNew(() => _ucsApi.eftp_do(_pvSelf, message, ref result), token);
            // The timeout is in seconds, so 30 waits 30000 ms. If the delay wins, the eftp_do call
            // is not stopped: the timeout is returned only once it has ended, since the caller
            // then destroys the handle and frees the library it runs on.
            if (await Task.WhenAny(task, Task.Delay(timeout * 1000, token)).ConfigureAwait(false) == task)
            {
                // Any return value other than "0" is reported as UnknownError, with the reply text
                // the call left.
                return task.IsCompleted && task.Result == "0"
                    ? new UcsResult { Success = true, Data = result }
                    : new UcsResult { Success = false, Data = result, ErrorCode = UcsError.UnknownError };
            }
            // The token was created here and is never cancelled before this point, so this always
            // cancels. By then the delay has already finished.
            if (token.CanBeCanceled)
            {
                tokenSource.Cancel();
            }
            await Task.WhenAny(task).ConfigureAwait(false);
            // Data holds whatever the native call had written by the time it returned.
            return new UcsResult { Success = false, Data = result, ErrorCode = UcsError.Timeout };
        }

        /// <summary>
        /// The same exchange as MakeRequest, typed for Payment's result. It also logs in when the
        /// terminal id is missing.
        /// </summary>
        private async Task<UcsResult<PaymentResult>> MakePaymentRequest(string message, int timeout)
        {
            // Either missing value triggers a login, and a failed login returns its reply data
            // with UnknownError.
            if (string.IsNullOrWhiteSpace(_pvSelf) || string.IsNullOrWhiteSpace(_terminalId))
            {
                var loginResult = await Login().ConfigureAwait(false);
                if (!loginResult.Success)
                {
                    return new UcsResult<PaymentResult> { Success = false, Data = loginResult.Data, ErrorCode = UcsError.UnknownError };
                }
            }

            var result = "";
            var tokenSource = new System.Threading.CancellationTokenSource();
            var token = tokenSource.Token;
            // The captured result receives the reply through ref on the worker task.
            var task = Task.Factory.StartNew(() => _ucsApi.eftp_do(_pvSelf, message, ref result), token);
            // The timeout is in seconds, as in MakeRequest.
            if (await Task.WhenAny(task, Task.Delay(timeout * 1000, token)).ConfigureAwait(false) == task)
            {
                return task.IsCompleted && task.Result == "0"
                    ? new UcsResult<PaymentResult> { Success = true, Data = result }
                    : new UcsResult<PaymentResult> { Success = false, Data = result, ErrorCode = UcsError.UnknownError };
            }
            if (token.CanBeCanceled)
            {
                tokenSource.Cancel();
            }
            // As in MakeRequest, the timeout is returned only once the native call has ended.
            await Task.WhenAny(task).ConfigureAwait(false);
            return new UcsResult<PaymentResult> { Success = false, Data = result, ErrorCode = UcsError.Timeout };
        }

        /// <summary>
        /// Shows an in-between reply on the form. Being async void, it runs unawaited and its
        /// callers go on at once.
        /// </summary>
        [STAThread]
        private async void ProcessTemporaryResponse(UcsMessage message, UcsForm form)
        {
            // Without a form there is nowhere to show anything, so the reply is ignored.
            if (form == null)
                return;

            // Waits, then ends the session and logs in. Login blocks this call through Result, and
            // the working directory is restored only inside Login.
            if (message.OperationType == UcsOperationType.InitialResponseRequiresLoginFirst)
            {
                await Task.Delay(3000);
                ShowMessageOnForm(form, UcsResource.please_wait);
                _ucsApi.eftp_destroy(_pvSelf);
                _ucsApi.Free();
                var loginResult = Login().Result;
                if (!loginResult.Success)
                {
                    ShowMessageOnForm(form, string.Format(UcsResource.terminal_authorization_error_with_data, message.Data));
                }
                return;
            }
            // Shows the parsing error text and then pauses. Callers have already moved on, because
            // the method is not awaited.
            if (message.OperationType == UcsOperationType.InitialResponseErrorParsingRequest)
            {
                ShowMessageOnForm(form, string.Format(UcsResource.error_parsing_request_with_data, message.Data));
                await Task.Delay(3000).ConfigureAwait(false);
                return;
            }
            // Any other reply type shows its data as the message text.
            ShowMessageOnForm(form, message.Data);
        }


        /// <summary>
        /// Opens its own session, sends the login request with a terminal id of ten zeros, and on
        /// success stores the terminal id from the reply. In every outcome it destroys the session,
        /// frees the library and restores the working directory before it returns.
        /// </summary>
        private async Task<UcsResult> Login()
        {
            var result = "";
            // "0000000000" stands in the terminal id position because the real id is not known
            // until the login reply.
            var loginMessage = UcsMessage.CreateMessage(UcsOperationType.Login, "0000000000", "01", "");
            var tokenSource = new System.Threading.CancellationTokenSource();
            var token = tokenSource.Token;
            _ucsApi.Load(@"C:\UCS\BIN");
            _pvSelf = _ucsApi.eftp_create(@"micromgl.cfg");
            var task = Task.Factory.StartNew(() => _ucsApi.eftp_do(_pvSelf, loginMessage, ref result), token);
            // The login exchange is given ten seconds. On timeout the native call is not stopped
            // (the token only stops the delay and a task that has not started), so the handle is
            // destroyed and the library freed only after it has ended.
            if (await Task.WhenAny(task, Task.Delay(10000, token)).ConfigureAwait(false) == task)
            {

                // Success needs eftp_do to return "0" and the reply to start with "31". The ten
                // characters after that become the terminal id, so a reply beginning
                // "311234567890" gives "1234567890".
                if (task.Result == "0" && result.Substring(0, 2) == "31")
                {
                    _terminalId = result.Substring(2, 10);
                    // Pauses 3 s before closing the session, on both the success and failure
                    // paths.
                    await Task.Delay(3000).ConfigureAwait(false);
                    _ucsApi.eftp_destroy(_pvSelf);
                    _ucsApi.Free();
                    Directory.SetCurrentDirectory(_appWorkingDir);
                    return new UcsResult { Success = true, Data = result };
                }
                // Any other return value or reply prefix is a failed login. _terminalId keeps its
                // earlier value.
                await Task.Delay(3000).ConfigureAwait(false);
                _ucsApi.eftp_destroy(_pvSelf);
                _ucsApi.Free();
                Directory.SetCurrentDirectory(_appWorkingDir);
                return new UcsResult { Success = false, Data = result, ErrorCode = UcsError.UnknownError };
            }
            // This point is reached only on timeout, after the 10 s delay has finished.
            if (token.CanBeCanceled)
            {
                tokenSource.Cancel();
            }
            await Task.WhenAny(task).ConfigureAwait(false);
            _ucsApi.eftp_destroy(_pvSelf);
            _ucsApi.Free();
            Directory.SetCurrentDirectory(_appWorkingDir);
            // On timeout the 3 s pause comes after the session is closed, not before.
            await Task.Delay(3000).ConfigureAwait(false);
            return new UcsResult { Success = false, Data = result, ErrorCode = UcsError.Timeout };
        }

        /// <summary>
        /// Formats a length as two hexadecimal digits, capped at "FF". For example, 5 becomes "05",
        /// 26 becomes "1A", and 300 (hexadecimal "12C") becomes "FF".
        /// </summary>
        private string GetDataLength(string data)
        {
            var result = data.Length.ToString("X");
            if (result.Length > 1)
            {
                if (result.Length <= 2)
                    return result;
                return "FF";
            }
            return "0" + result;
        }

        /// <summary>
        /// Wraps a result without setting ErrorCode, so the error code keeps its default. The
        /// callers that need a specific code build the result themselves.
        /// </summary>
        private UcsResult<T> GetUcsResult<T>(bool success, string data, T result)
        {
            return new UcsResult<T>
            {
                Success = success,
                Result = result,
                Data = data
            };
        }
    }
}
