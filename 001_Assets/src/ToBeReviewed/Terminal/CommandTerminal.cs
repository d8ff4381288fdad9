/*
 * Types shared by the command terminal: its open states, log entry kinds, a log entry record, and
 * a command's handler, argument limits and help text.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace CommandTerminal
{
    public enum TerminalState
    {
        Close, OpenSmall, OpenFull
    }

    public enum TerminalLogType
    {
        Error,
        Assert,
        Warning,
        Message,
        Exception,
        Input,
        ShellMessage
    }

    public struct LogItem
    {
        public TerminalLogType type;
        public string message;
        public string stack_trace;
    }

    public struct CommandInfo
    {
        public Action<CommandArg[]> proc;
        public int max_arg_count;
        public int min_arg_count;
        public string help;
    }
}
