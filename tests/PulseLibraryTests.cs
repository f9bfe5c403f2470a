/*
 * Exercises the pulse library's naming rules. It covers default names, reuse of freed names,
 * removal by index with its ElementRemoved event, and refusal of duplicate, empty, same-object and
 * unknown names.
 */
using SolleTix.Engine.Exceptions;
using Xunit;

namespace SolleTix.Engine.Tests
{
	public class PulseLibraryTests
	{
		[Fact]
		public void NewPulsesAreNamedInTurnAndCanBeRemoved()
		{
			PulseBuildingProject project = new PulseBuildingProject();
			project.New("library");
			PulseGeneratorLibrary library = project.RefPulseLibrary;

			PulseGeneratorLibraryElement first = library.AddNewPulseGeneratorElement();
			Assert.Equal("New Pulse 1", first.Name);
			Assert.Equal("New Pulse 2", library.AddNewPulseGeneratorElement().Name);

			library.Remove(first);
			Assert.False(library.HasPulse("New Pulse 1"));
			// Removing New Pulse 1 frees the lowest number, so the next default name takes it
			// again instead of New Pulse 3.
			Assert.Equal("New Pulse 1", library.AddNewPulseGeneratorElement().Name);
			Assert.Equal(2, library.Count);

			// removed by its index, the pulse leaves the library and its names
			PulseGeneratorLibraryElement second = library[0];
			NameBasedLibraryElement removed = null;
			library.ElementRemoved += (sender, e) => removed = e.element;
			library.Remove(0);
			Assert.Same(second, removed);
			// The test passes only if this rename raises no exception once the element is out of
			// the library.
			second.Name = "New Pulse 1";
		}

		[Fact]
		public void DuplicateEmptyAndMissingNamesAreRefused()
		{
			PulseGeneratorLibrary library = new PulseGeneratorLibrary();
			PulseGeneratorLibraryElement pulse = library.AddNewPulseGeneratorElement("Radar");

			// Names are compared without regard to case, so RADAR clashes with Radar; the lookup
			// of radar at the end relies on the same rule.
			Assert.Throws<NameAlreadyExistException>(() => library.AddNewPulseGeneratorElement("RADAR"));
			Assert.Throws<NameNotEmptyException>(() => library.AddNewPulseGeneratorElement(""));
			// A new element that wraps the same generator object is refused, even though its name
			// differs.
			Assert.Throws<ObjectAlreadyExistException>(() => library.Add(new PulseGeneratorLibraryElement("Copy", pulse.RefPulseGenerator)));
			Assert.Throws<NameAlreadyExistException>(() => library.AddNewPulseGeneratorElement("Other").Name = "radar");
			CannotFindElementException missing = Assert.Throws<CannotFindElementException>(() => library["Sonar"]);
			Assert.Contains("\"Sonar\"", missing.Message);
			Assert.Same(pulse, library["radar"]);
		}
	}
}
