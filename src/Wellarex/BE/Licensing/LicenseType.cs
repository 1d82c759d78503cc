/*
 * Names the two licence kinds: a trial and a professional one.
 */
namespace Wellarex.BE.Licensing
{
    enum LicenseType { TRIAL, PROFESSIONAL }
}
