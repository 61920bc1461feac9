/*
 * Describes a dated event with text and a link, classified by one event type and associated with
 * any number of companies.
 */
using System;
using System.Collections.Generic;

namespace Tallatro.Core.Models;

public class Event
{
    public int Id { get; set; }
    public string Text { get; set; }
    public DateTime Date { get; set; }
    public string Link { get; set; }
    public int TypeEventId { get; set; }
    public DateTime CreatedAt { get; set; }
    public DateTime UpdatedAt { get; set; }

    // Навигационные свойства
    public TypeEvent TypeEvent { get; set; }
    /// <summary>
    /// Starts as an empty list rather than null.
    /// </summary>
    public ICollection<Company> Companies { get; set; } = new List<Company>();
}
