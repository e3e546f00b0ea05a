// The Exchange runner reaches the admin-role and mobile-device collectors of this runner.
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("ExchgTaskRunner")]
