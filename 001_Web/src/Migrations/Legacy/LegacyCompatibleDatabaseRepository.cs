using System;
using AutoMapper;

namespace Display.Migrations.Legacy
{
    internal class LegacyCompatibleDatabaseRepository : IDisposable
    {
        readonly LegacyCompatibleStorageContext _context;
        readonly IMapper _mapper = LegacyTypeMapConfig.Create();

        public LegacyCompatibleDatabaseRepository(LegacyCompatibleStorageContext context)
        {
            _context = context;
        }

        public void Dispose()
        {
            _context.Dispose();
        }
    }
}
