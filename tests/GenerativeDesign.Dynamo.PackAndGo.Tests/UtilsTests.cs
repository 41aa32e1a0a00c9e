/*
 * Tests the Utils helpers: the raw generic base check in its static and extension forms, the UI
 * language flag, which keeps a supported culture and falls back to en-US, and the assembly version
 * comparison with its null guard.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using GenerativeDesign.Dynamo.PackAndGo.Extensions;
using Xunit;

namespace GenerativeDesign.Dynamo.PackAndGo.Tests
{
    public class UtilsTests
    {
        private class IntList : List<int> { }

        [Fact]
        public void RawGenericChecksFindAClosedGenericBaseOnly()
        {
            // IntList derives from the closed List<int>, which matches the open List<>; string has
            // no such base.
            Assert.True(Utils.IsSubclassOfRawGeneric(typeof(List<>), typeof(IntList)));
            Assert.False(Utils.IsSubclassOfRawGeneric(typeof(List<>), typeof(string)));
            Assert.True(typeof(List<>).IsRawGenericAssignableFrom(typeof(IntList)));
            Assert.False(typeof(List<>).IsRawGenericAssignableFrom(typeof(string)));
        }

        [Fact]
        public void LanguageFlagKeepsASupportedCultureAndFallsBackToEnglish()
        {
            // Other code on this thread shares its UI culture, so the culture is saved here and
            // restored in finally, even when an assert fails.
            var culture = Thread.CurrentThread.CurrentUICulture;
            try
            {
                Thread.CurrentThread.CurrentUICulture = new CultureInfo("de-DE");
                Assert.Equal("de-DE", Utils.LanguageFlag());
                Thread.CurrentThread.CurrentUICulture = new CultureInfo("nl-NL");
                Assert.Equal("en-US", Utils.LanguageFlag());
            }
            finally
            {
                Thread.CurrentThread.CurrentUICulture = culture;
            }
        }

        [Fact]
        public void IsAtLeastVersionComparesTheAssemblyVersion()
        {
            var assembly = typeof(Utils).Assembly;
            // Both asserts hold only if the assembly's version is at least 1.0 and below 2.0.
            Assert.True(assembly.IsAtLeastVersion(new Version(1, 0)));
            Assert.False(assembly.IsAtLeastVersion(new Version(2, 0)));
            Assert.Throws<ArgumentNullException>(() => Utils.IsAtLeastVersion(null, new Version(1, 0)));
        }
    }
}
