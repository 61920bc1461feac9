/*
 * Declares the contract for loading what's-new items, finding the latest version, and showing them
 * in a window with an optional owner.
 */
using System;
using System.Collections.Generic;
using System.Windows;

namespace Tallatro.WpfUI.Infrastructure.WhatsNew;

public interface IWhatsNewService
{
    IReadOnlyList<WhatsNewItem> Load();
    bool TryGetLatest(out Version version);
    bool? Show(Window? owner = null);
}
