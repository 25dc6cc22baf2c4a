/*
 * Defines the orders in which server tabs can be listed and converts between each order and its
 * display text, so a label picked from a list can be turned back into the enum.
 */
using System;

namespace Core.Servers;

public enum ServerTabOrder
{
    NameAscending,
    NameDescending,
    DateAscending,
    DateDescending,
    Custom,
    Running,
}

public static class ServerTabOrderExtensions
{
    public static string GetDescription(this ServerTabOrder tabOrder)
    {
        switch (tabOrder)
        {
            case ServerTabOrder.NameAscending:
                return "Ascending by name";
            case ServerTabOrder.NameDescending:
                return "Descending by name";
            case ServerTabOrder.DateAscending:
                return "Ascending by date";
            case ServerTabOrder.DateDescending:
                return "Descending by date";
            case ServerTabOrder.Custom:
                return "Custom";
            // Running has no case of its own, so it lands here and maps to an empty string.
            default:
                return "";
        }
    }

    /// <summary>
    /// Walks the values in declaration order and returns the first whose label equals the text
    /// exactly. Unknown or null text falls back to NameAscending, while an empty string returns
    /// Running, the only member whose label is empty.
    /// </summary>
    public static ServerTabOrder GetValue(string description)
    {
        foreach (ServerTabOrder tabOrder in Enum.GetValues(typeof(ServerTabOrder)))
        {
            if (description == tabOrder.GetDescription())
            {
                return tabOrder;
            }
        }

        return ServerTabOrder.NameAscending;
    }
}
