/*
 * View model for the dialog that picks how missing study dependencies are loaded. Options is built
 * from every DependenciesResolveType value except Transient, so only None and the remaining modes
 * can be chosen, and the selection starts at None, which loads nothing.
 */
using Dynamo.Core;

using GenerativeDesign.Dynamo.PackAndGo.Enums;

using System;
using System.Collections.Generic;
using System.Linq;
using GenerativeDesign.Dynamo.PackAndGo.Properties;

namespace GenerativeDesign.Dynamo.PackAndGo.ViewModels
{
    public class DependenciesResolveViewModel : NotificationObject
    {
        private DependenciesResolveType selection;

        public string Title => Resources.ResolveDependencies_UI_Title;

        public ICollection<DependenciesResolveType> Options { get; }

        public DependenciesResolveType Selection
        {
            get => selection;
            set
            {
                selection = value;
                // Raising the change lets the bound view update when Selection is set from code.
                this.RaisePropertyChanged(nameof(Selection));
            }
        }

        public DependenciesResolveViewModel()
        {
            this.Options = Enum.GetValues(typeof(DependenciesResolveType)).Cast<DependenciesResolveType>().ToList();
            this.Options.Remove(DependenciesResolveType.Transient);
            this.Selection = DependenciesResolveType.None;
        }
    }
}
