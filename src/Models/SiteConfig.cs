/*
 * Declares two immutable records that each describe one site configuration field by key and label.
 */
using System.ComponentModel.DataAnnotations;

namespace BriviRio.Models;

public record ImageField(string Key, string Label, string Accept, int MaxBytes);
/// <summary>
/// Record equality compares Options by array reference, not by contents.
/// </summary>
public record IconField(string Key, string Label, string[] Options);
