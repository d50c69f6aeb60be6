/*
 * Three-way result of a check: passed, failed, or passed with warnings.
 */
namespace BelvaTro.Common.Data
{
    public enum CheckResult { True, False, WithWarnings }
}
