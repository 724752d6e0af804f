using Nexus.Core.Shared.Data;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Nexus.Core.Shared.Interfaces
{
    /// <summary>
    /// Interface to handle the UI interaction from a parserPlugin.
    /// </summary>
    public interface IParserUIInteraction
    {
        /// <summary>
        /// Display an info message to the UI
        /// </summary>
        /// <param name="title"></param>
        /// <param name="message"></param>
        /// <param name="buttonText"></param>
        /// <returns></returns>
        Task Info(string title, string message, string buttonText);

        /// <summary>
        /// Show a confirmation UI to the user and returns the user selection
        /// </summary>
        /// <param name="title"></param>
        /// <param name="message"></param>
        /// <param name="okButton"></param>
        /// <param name="cancelButton"></param>
        /// <returns>True if the ok button has been clicked</returns>
        Task<bool> Confirm(string title, string message, string okButton, string cancelButton = "");

        /// <summary>
        /// Prompts the user some data
        /// </summary>
        /// <param name="title"></param>
        /// <param name="message"></param>
        /// <returns></returns>
        Task<string> Prompt(string title, string message, string initialValue = "", bool requiredInput = false);

        /// <summary>
        /// Returns a key from askOptions. The nullable result leaves room for no choice being made.
        /// </summary>
        Task<Guid?> PromptForDateWithOptions(string message, Dictionary<Guid, DateTime> askOptions);

        /// <summary>
        /// Lists the collected items, which may be exceptions or warnings. The bool carries the
        /// user's answer.
        /// </summary>
        Task<bool> PromptExceptions(string title, string okButton, string cancelButton, List<ParserErrorItem> errors);

        /// <summary>
        /// datasetMinTime passes the earliest time in the dataset to the prompt.
        /// </summary>
        Task<TimeZoneInfo> PromptForTimeZones(string message, DateTime datasetMinTime);

        /// <summary>
        /// Unlike PromptForDateWithOptions, the result is not nullable.
        /// </summary>
        Task<DateTime> PromptDate(string title, string message, DateTime defaultValue);
    }
}
