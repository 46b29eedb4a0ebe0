/*
 * Checks that RelayCommand passes the command parameter to its predicate and action and that one
 * without a predicate can execute null. Also checks that RelayCommand<T> converts string
 * parameters as XAML passes them.
 */
namespace Tallavel.Access.Tests.Controls
{
    using System;
    using Tallavel.Access.ControlLibrary.Commands;
    using Xunit;

    public class RelayCommandTests
    {
        [Fact]
        public void PredicateAndActionGetTheCommandParameter()
        {
            object executed = null;
            var command = new RelayCommand(p => executed = p, p => p is string);

            Assert.False(command.CanExecute(1));
            Assert.True(command.CanExecute("call"));
            command.Execute("call");
            Assert.Equal("call", executed);
            Assert.True(new RelayCommand(_ => { }).CanExecute(null));
            Assert.Throws<ArgumentNullException>(() => new RelayCommand(null));
        }

        [Fact]
        public void TypedCommandConvertsXamlParameters()
        {
            var modes = new RelayCommand<DayOfWeek>(_ => { }, d => d == DayOfWeek.Monday);
            bool? switched = null;
            var toggle = new RelayCommand<bool>(b => switched = b);

            // "Monday" is converted to DayOfWeek.Monday before the predicate runs.
            Assert.True(modes.CanExecute("Monday"));
            Assert.False(modes.CanExecute(DayOfWeek.Friday));
            toggle.Execute("True");
            Assert.True(switched);
            // A null parameter reaches the bool action as false.
            toggle.Execute(null);
            Assert.False(switched);
        }
    }
}
