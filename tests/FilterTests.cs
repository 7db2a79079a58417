/*
 * Runs xUnit checks on the filter settings and on the list view models that feed the filter
 * pickers. FilterConfig is compared with the whole-project default both when new and after Reset.
 * The phase, level, workset, creator, editor and filter view models are checked for picking the
 * selected item by id, falling back to the first item. Further tests expect the workset, creator,
 * editor and filter lists to report content only when they hold more than the -1 placeholder, and
 * the filter list to come out ordered by name.
 */
using System.Collections.ObjectModel;
using System.Linq;
using ModelBrowser.DataModels;
using ModelBrowser.ViewModels;
using Xunit;

namespace ModelBrowser.Tests
{
    /// <summary>The filter state and the lists that the filters are picked from.</summary>
    public class FilterTests
    {
        [Fact]
        public void FilterConfigStartsAndResetsToTheWholeUnfilteredProject()
        {
            // Every field is moved off its default, so the loop below shows Reset restoring each
            // one.
            var changed = new FilterConfig { Scope = TreeScope.Selection, Type = TreeType.Model, PhaseId = 3, LevelId = 3, FilterId = 3, WorksetId = 3, OptionId = 3, CreatorId = 3, EditorId = 3, KeyWords = "wall" };
            changed.Reset();

            foreach (FilterConfig filter in new[] { new FilterConfig(), changed })
            {
                Assert.Equal(TreeScope.Project, filter.Scope);
                Assert.Equal(TreeType.All, filter.Type);
                // Minus one is the "none" id of every id filter, both for a new config and after
                // Reset.
                Assert.All(new[] { filter.PhaseId, filter.LevelId, filter.FilterId, filter.WorksetId, filter.OptionId, filter.CreatorId, filter.EditorId }, id => Assert.Equal(-1, id));
                Assert.Equal("", filter.KeyWords);
            }
        }

        [Fact]
        public void ListViewModelsSelectTheItemWithTheIdElseTheFirst()
        {
            // Each list starts with a -1 item. Id 5 is present and gets picked, while 42 matches
            // nothing, so the view model falls back to the item at index 0.
            var phases = new ObservableCollection<PhaseItem> { new PhaseItem { Id = -1 }, new PhaseItem { Id = 5 } };
            var levels = new ObservableCollection<LevelItem> { new LevelItem { Id = -1 }, new LevelItem { Id = 5 } };
            var worksets = new ObservableCollection<WorksetItem> { new WorksetItem { Id = -1 }, new WorksetItem { Id = 5 } };
            var creators = new ObservableCollection<CreatorItem> { new CreatorItem { Id = -1 }, new CreatorItem { Id = 5 } };
            var editors = new ObservableCollection<EditorItem> { new EditorItem { Id = -1 }, new EditorItem { Id = 5 } };

            Assert.Same(phases[1], new PhaseViewModel(phases, 5).SelectedItem);
            Assert.Same(phases[0], new PhaseViewModel(phases, 42).SelectedItem);
            Assert.Same(levels[1], new LevelViewModel(levels, 5).SelectedItem);
            Assert.Same(levels[0], new LevelViewModel(levels, 42).SelectedItem);
            Assert.Same(worksets[1], new WorksetViewModel(worksets, 5).SelectedItem);
            Assert.Same(worksets[0], new WorksetViewModel(worksets, 42).SelectedItem);
            Assert.Same(creators[1], new CreatorViewModel(creators, 5).SelectedItem);
            Assert.Same(creators[0], new CreatorViewModel(creators, 42).SelectedItem);
            Assert.Same(editors[1], new EditorViewModel(editors, 5).SelectedItem);
            Assert.Same(editors[0], new EditorViewModel(editors, 42).SelectedItem);
        }

        [Fact]
        public void WorksharingListsShowOnlyWhenThereIsMoreThanThePlaceholder()
        {
            var one = new ObservableCollection<WorksetItem> { new WorksetItem { Id = -1 } };
            var two = new ObservableCollection<WorksetItem> { new WorksetItem { Id = -1 }, new WorksetItem { Id = 5 } };

            // A list holding only the -1 placeholder counts as not workshared; one more item makes
            // DocIsWorkshared true.
            Assert.False(new WorksetViewModel(one).DocIsWorkshared);
            Assert.True(new WorksetViewModel(two).DocIsWorkshared);
            Assert.False(new CreatorViewModel(new ObservableCollection<CreatorItem> { new CreatorItem { Id = -1 } }).DocIsWorkshared);
            Assert.True(new EditorViewModel(new ObservableCollection<EditorItem> { new EditorItem { Id = -1 }, new EditorItem { Id = 5 } }).DocIsWorkshared);
        }

        [Fact]
        public void FilterListIsShownByNameAndDefaultsToTheFirstGivenItem()
        {
            var none = new FilterItem { Id = -1, Name = "<None>" };
            var walls = new FilterItem { Id = 7, Name = "Walls" };
            var doors = new FilterItem { Id = 8, Name = "Doors" };
            var model = new FilterViewModel(new ObservableCollection<FilterItem> { none, walls, doors }, 42);

            // The test expects <None> at the front and Doors before Walls, though Walls was given
            // first. Id 42 matches nothing, so the selection is the first item given.
            Assert.Equal(new[] { none, doors, walls }, model.FilterCollection);
            Assert.Same(none, model.SelectedItem);
            Assert.True(model.DocHasFilters);
            // Passing the already ordered collection with id 8 selects the Doors item.
            Assert.Same(doors, new FilterViewModel(model.FilterCollection, 8).SelectedItem);
            // With only the placeholder in the list, DocHasFilters is false.
            Assert.False(new FilterViewModel(new ObservableCollection<FilterItem> { none }).DocHasFilters);
        }
    }
}
