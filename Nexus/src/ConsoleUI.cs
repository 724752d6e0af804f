/*
 * Answers the dialog questions of parsers and project opening without a user. Each question is
 * written to the console with its chosen answer, and the answer is returned as an already
 * completed task, so awaiting callers continue at once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Nexus.Core.Shared.Data;
using Nexus.Core.Shared.Interfaces;

namespace Nexus
{
    /// <summary>
    /// Console form of the dialogs a parser or a project open shows: each question is printed
    /// with the answer a user gives by pressing OK on it (the offered value, the OK button, UTC).
    /// </summary>
    internal class ConsoleUI : IParserUIInteraction
    {
        public Task Info(string title, string message, string buttonText)
        {
            Console.WriteLine($"info \"{title}\": {message}");
            return Task.CompletedTask;
        }

        public Task<bool> Confirm(string title, string message, string okButton, string cancelButton = "")
        {
            Console.WriteLine($"confirm \"{title}\": {message} -> {okButton}");
            // The cancel button is never chosen; every confirmation returns true.
            return Task.FromResult(true);
        }

        public Task<string> Prompt(string title, string message, string initialValue = "", bool requiredInput = false)
        {
            Console.WriteLine($"prompt \"{title}\": {message} -> {initialValue}");
            // The offered value is returned as it is, also when requiredInput is set.
            return Task.FromResult(initialValue);
        }

        public Task<Guid?> PromptForDateWithOptions(string message, Dictionary<Guid, DateTime> askOptions)
        {
            // The first key in the dictionary's enumeration order is chosen; an empty dictionary
            // gives null.
            var first = askOptions.Select(x => (Guid?)x.Key).FirstOrDefault();
            Console.WriteLine($"prompt date: {message} -> {first}");
            return Task.FromResult(first);
        }

        public Task<bool> PromptExceptions(string title, string okButton, string cancelButton, List<ParserErrorItem> errors)
        {
            Console.WriteLine($"errors \"{title}\":");
            foreach (var error in errors)
                Console.WriteLine($"  {error.ErrorType}: {error.Message}");
            // After the errors are listed the answer is always true, as if OK were pressed.
            return Task.FromResult(true);
        }

        public Task<TimeZoneInfo> PromptForTimeZones(string message, DateTime datasetMinTime)
        {
            Console.WriteLine($"prompt time zone \"{message}\" ({datasetMinTime:s}) -> UTC");
            // The time zone is UTC whatever the dataset's earliest time, which is printed in the
            // sortable "s" format.
            return Task.FromResult(TimeZoneInfo.Utc);
        }

        public Task<DateTime> PromptDate(string title, string message, DateTime defaultValue)
        {
            Console.WriteLine($"prompt date \"{title}\": {message} -> {defaultValue:s}");
            return Task.FromResult(defaultValue);
        }
    }
}
