// Stand-in for Unity's test runner: [UnityTest] runs an IEnumerator test method under NUnit, running
// engine frames for each yield.
using System;
using System.Collections;
using NUnit.Framework;
using NUnit.Framework.Interfaces;
using NUnit.Framework.Internal;
using NUnit.Framework.Internal.Builders;
using NUnit.Framework.Internal.Commands;

namespace UnityEngine.TestTools
{
    /// <summary>
    /// After the fixture's [SetUp], one frame runs (a scene loaded in SetUp is built and started), then
    /// the test steps: after each yield, frames run until the yielded instruction is satisfied. A failed
    /// assertion fails the test, and so does an exception the engine caught and logged meanwhile.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class UnityTestAttribute : NUnitAttribute, ISimpleTestBuilder, IImplyFixture, IWrapTestMethod
    {
        public TestMethod BuildFrom(IMethodInfo method, Test suite)
        {
            // An expected result makes NUnit accept the IEnumerator return value; the wrapper
            // below runs the method instead of comparing that result.
            var parameters = new TestCaseParameters { ExpectedResult = null };
            return new NUnitTestCaseBuilder().BuildTestMethod(method, suite, parameters);
        }

        public TestCommand Wrap(TestCommand command) => new EnumeratorCommand(command);

        private sealed class EnumeratorCommand : DelegatingTestCommand
        {
            public EnumeratorCommand(TestCommand innerCommand) : base(innerCommand)
            {
            }

            public override TestResult Execute(TestExecutionContext context)
            {
                int exceptionsBefore = Engine.ExceptionCount;
                try
                {
                    Engine.Frame();
                    CheckExceptions(exceptionsBefore);
                    var method = ((TestMethod)context.CurrentTest).Method.MethodInfo;
                    Run((IEnumerator)method.Invoke(context.TestObject, null), exceptionsBefore);
                    context.CurrentResult.SetResult(ResultState.Success);
                }
                catch (Exception e)
                {
                    context.CurrentResult.RecordException(e is System.Reflection.TargetInvocationException { InnerException: { } inner } ? inner : e);
                }
                return context.CurrentResult;
            }

            private static void Run(IEnumerator steps, int exceptionsBefore)
            {
                while (steps.MoveNext())
                {
                    if (steps.Current is IEnumerator nested) Run(nested, exceptionsBefore);
                    else if (steps.Current is WaitForSeconds wait)
                    {
                        float end = Time.time + wait.seconds;
                        do Engine.Frame();
                        while (Time.time < end - 1e-4f);
                    }
                    else Engine.Frame();
                    CheckExceptions(exceptionsBefore);
                }
            }

            private static void CheckExceptions(int before)
            {
                if (Engine.ExceptionCount > before)
                    Assert.Fail($"{Engine.ExceptionCount - before} unhandled exception(s) logged during the test (see the error output).");
            }
        }
    }
}
