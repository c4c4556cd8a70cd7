/*
 * Forwards asynchronous calls, each with a dynamic input, to one MainFormViewEdge resolved from a
 * service container that the static constructor builds. The fields are static, so every instance
 * shares the same container and view. Action methods return "Ok" on success. When the view call
 * throws, they pass the exception message to MainFormView.Error and return that message. Query
 * methods run on a thread-pool task and return the view's data, or null after reporting the error.
 * Load hands the view sixteen callbacks taken from the input.
 */
using LabelCreator.D365;
using LabelCreator.Data;
using LabelCreator.LabelCreatorServices;
using LabelCreator.Models;
using LabelCreator.Utils;
using LabelCreator.ViewModels;
using LabelCreatorEdge.Views;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace LabelCreatorEdge
{
    public class LabelCreatorEdge
    {
        private static readonly IServiceProvider serviceProvider;
        /// <summary>
        /// Wrapped in Lazy so the view is resolved on the first read of MainFormView rather than
        /// during type initialisation.
        /// </summary>
        private static Lazy<MainFormViewEdge> mainFormView;

        private static MainFormViewEdge MainFormView
        {
            get
            {
                return mainFormView.Value;
            }
        }
        static LabelCreatorEdge()
        {
            // The factory reads serviceProvider, which is only assigned on the next statement.
            // This works because Lazy runs the factory on the first Value read, after the static
            // constructor has finished.
            mainFormView = new Lazy<MainFormViewEdge>(() => serviceProvider.GetRequiredService<MainFormViewEdge>());
            // ILabelCreatorModel and IConfigurationStorageable are registered through factories
            // that resolve the concrete LabelCreatorModel and MainFormViewModel registrations,
            // rather than through types of their own.
            serviceProvider = new LabelCreatorServiceCollection().Add<MainFormViewEdge>()
               .Add<MainFormViewModel>()
               .Add<ILabelSearchService, LabelSearchService>()
               .Add<CamelTextTransformationModel>()
               .Add<LabelFilesModel>()
               .Add<ViewModels.LabelLanguageViewModel>()
               .Add<LabelCreatorModel>()
               .Add<ILabelCreatorModel>(x => x.GetRequiredService<LabelCreatorModel>())
               .Add<IAxMetadata, AxMetadata>()
               .Add<IConfigurationStorageable>(x => x.GetRequiredService<MainFormViewModel>())
               .BuildServiceProvider();
        }

        /// <summary>
        /// Each member is read from the dynamic input. A missing member, or a value that cannot
        /// convert (for example a null into a bool), throws inside the try and is returned as the
        /// message.
        /// </summary>
        public async Task<object> SelectLabel(dynamic input)
        {
            try
            {
                string labelStr = input.labelStr;
                string labelDescription = input.labelDescription;
                string labelPrefix = input.labelPrefix;
                bool selectDescription = input.selectDescription;
                bool searchLabel = input.searchLabel;
                // The argument order differs from the read order: selectDescription comes before
                // labelPrefix.
                MainFormView.SelectLabel(labelStr, labelDescription, selectDescription, labelPrefix, searchLabel);
            }
            catch (Exception e)
            {
                MainFormView.Error(e.Message);
                // Returning the exception message instead of "Ok" lets the caller tell failure
                // from success by the result string alone.
                return await ReturnResult(e.Message);
            }

            return await ReturnOk();
        }

        public async Task<object> SetText(dynamic input)
        {
            try
            {
                MainFormView.SetText(input.Id, input.Text);
            }
            catch (Exception e)
            {
                MainFormView.Error(e.Message);
                return await ReturnResult(e.Message);
            }
            return await ReturnOk();
        }

        public async Task<object> SetHistoryItemSelected(dynamic input)
        {
            try
            {
                // ItemIndex stays dynamic, so the SetHistoryItemSelected overload is chosen at run
                // time from its actual type.
                MainFormView.SetHistoryItemSelected(input.ItemIndex);
            }
            catch (Exception e)
            {
                MainFormView.Error(e.Message);
                return await ReturnResult(e.Message);
            }
            return await ReturnOk();
        }

        public async Task<object> DeleteSelectedHistory(dynamic input)
        {
            try
            {
                // Input that is not an object array becomes null. Cast<int> is deferred: for [1,
                // 3] the view gets the sequence 1, 3. An element that is not a boxed int fails
                // only when the sequence is enumerated.
                MainFormView.DeleteSelectedHistory((input as object[])?.Cast<int>());
            }
            catch (Exception e)
            {
                MainFormView.Error(e.Message);
                return await ReturnResult(e.Message);
            }
            return await ReturnOk();
        }

        private Task<object> ReturnOk()
        {
            // "Ok" is the success value shared by every action method.
            return ReturnResult("Ok");
        }

        private Task<object> ReturnResult(string result)
        {
            // Wraps a fixed string in a task so the awaiting callers produce it as their object
            // result.
            return Task.Run<object>(() => result);
        }

        /// <summary>
        /// Each callback is read from a named input member and passed in a fixed positional order.
        /// A missing member throws before the view is called.
        /// </summary>
        public async Task<object> Load(dynamic input)
        {
            try
            {
                MainFormView.Load(input.textControlsCallBack,
                                    input.updateItemsCallback,
                                    input.addItemCallback,
                                    input.deleteItemCallback,
                                    input.updateItemCallback,
                                    input.labelFileLoadedCallback,
                                    input.labelFileUnLoadedCallback,
                                    input.reloadLabelFileCallback,
                                    input.setSelectedListBoxLabelCallback,
                                    input.addLabelToolbarButtonCallback,
                                    input.showUpdateFormCallback,
                                    input.showExclamationIconTextCallback,
                                    input.showExclamationIconLabelCallback,
                                    input.showMessageCallback,
                                    input.updateSaveButtonCallback,
                                    input.messageCallBack);
            }
            catch (Exception e)
            {
                MainFormView.Error(e.Message);
                return await ReturnResult(e.Message);
            }
            return await ReturnOk();
        }

        public async Task<object> Close(dynamic input)
        {
            try
            {
                MainFormView.Close();
            }
            catch (Exception e)
            {
                MainFormView.Error(e.Message);
                return await ReturnResult(e.Message);
            }
            return await ReturnOk();
        }

        public async Task<object> GetState(dynamic input)
        {
            // Queries run on a thread-pool task and return null on failure. The caller sees the
            // error only through MainFormView.Error.
            return await Task.Run<object>(() =>
            {
                try
                {
                    return MainFormView.GetState();
                }
                catch (Exception e)
                {
                    MainFormView.Error(e.Message);
                    return null;
                }
            });
        }

        public async Task<object> GetParameters(dynamic input)
        {
            return await Task.Run<object>(() =>
            {
                try
                {
                    return MainFormView.GetParameters();
                }
                catch (Exception e)
                {
                    MainFormView.Error(e.Message);
                    return null;
                }
            });
        }

        public async Task<object> SetParameters(dynamic input )
        {
            // A null input is rejected before any member access, which would otherwise throw.
            if (input == null)
            {
                return await ReturnResult("Parameter input in null");
            }
            try
            {
                // A negative WordsCount is clamped, so -3 becomes 0 and 5 stays 5. Both file-name
                // lists accept any non-generic IEnumerable and turn each element into a string
                // with ToString. A null list or a null element throws and is reported through the
                // catch.
                var parameters = new LabelCreatorParameters
                {
                    TextPattern = input.TextPattern,
                    LabelIdPattern = input.LabelIdPattern,
                    WordsCount = input.WordsCount >= 0 ? input.WordsCount : 0,
                    PathToMetadata = input.PathToMetadata,
                    LabelIdGeneratorName = input.LabelIdGeneratorName,
                    CheckUpdatesAtStartup = input.CheckUpdatesAtStartup,
                    ReplaceCharsTableFileNames = ((System.Collections.IEnumerable)input.ReplaceCharsTableFileNames).Cast<object>().Select(x => x.ToString()).ToArray(),
                    IgnoredWordsTableFileNames = ((System.Collections.IEnumerable)input.IgnoredWordsTableFileNames).Cast<object>().Select(x => x.ToString()).ToArray()
                };
                
                MainFormView.SetParameters(parameters);
            }
            catch(Exception e)
            {
                MainFormView.Error(e.Message);
                return await ReturnResult(e.Message);
            }

            return await ReturnOk();
        }

        public async Task<object> SaveLabel(dynamic input)
        {
            try
            {
                MainFormView.SaveLabel();
            }
            catch (Exception e)
            {
                MainFormView.Error(e.Message);
                return await ReturnResult(e.Message);
            }
            return await ReturnOk();
        }

        public async Task<object> GetDropDownList(dynamic input)
        {
            // The conversion from dynamic to string happens outside the try, so non-string input
            // faults the returned task instead of going to MainFormView.Error.
            string dropDownId = input;
            return await Task.Run<object>(() =>
            {
                try
                {
                    return MainFormView.GetDropDownList(dropDownId);
                }
                catch (Exception e)
                {
                    MainFormView.Error(e.Message);
                    return null;
                }
            });
        }

        public async Task<object> GetLabelIdgeneratorList(dynamic input)
        {
            return await Task.Run<object>( () =>
            {
                try
                {
                    // ToArray copies the generator list at the moment of the call, and that array
                    // is what gets returned.
                    return MainFormView.LabelIdGeneratorList.ToArray();
                }
                catch (Exception e)
                {
                    MainFormView.Error(e.Message);
                    return null;
                }
            });
        }

        public async Task<object> SendCommand(dynamic command)
        {
            try
            {
                // The command stays dynamic, so ExecuteCommand overload resolution happens at run
                // time.
                MainFormView.ExecuteCommand(command);
            }
            catch (Exception e)
            {
                MainFormView.Error(e.Message);
                return await ReturnResult(e.Message);
            }

            return await ReturnOk();
        }

        public async Task<object> GetVersionString(dynamic input)
        {
            return await Task.Run<object>(() => {
                try
                {
                    // GetVersionString is static and does not create the view. The catch block
                    // still reads MainFormView, which resolves the view if it has not been created
                    // yet.
                    return MainFormViewEdge.GetVersionString();
                }
                catch (Exception e)
                {
                    MainFormView.Error(e.Message);
                    return null;
                }
            });
        }

        public async Task<object> CheckForUpdates(dynamic input)
        {
            try
            {
                // Same pattern as the other actions: the result is "Ok", or the exception message
                // after it is reported to the view.
                MainFormView.CheckForUpdates();
            }
            catch (Exception e)
            {
                MainFormView.Error(e.Message);
                return await ReturnResult(e.Message);
            }

            return await ReturnOk();
        }
    }
}
