// The screens run WinForms under Mono, whose drawing (libgdiplus) is not safe on several threads
// at once (the test host crashed now and then): test classes run one after another.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]
