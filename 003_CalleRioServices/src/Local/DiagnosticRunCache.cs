/*
 * Holds only the most recent diagnostic run result in memory; each Set replaces it and then raises
 * Changed so listeners can read the new Last.
 */
using CalleRio.Core.Abstractions;
using CalleRio.Core.Models;

namespace CalleRio.Services.Local;

/// <summary>Simple in-memory, last-run-only <see cref="IDiagnosticRunCache"/>. Not persisted.</summary>
public sealed class DiagnosticRunCache : IDiagnosticRunCache
{
    public DiagnosticRunResult? Last { get; private set; }

    public event EventHandler? Changed;

    public void Set(DiagnosticRunResult result)
    {
        Last = result;
        Changed?.Invoke(this, EventArgs.Empty);
    }
}
