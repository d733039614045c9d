/*
 * Creates a new entity context on each call from the stored connection string, with a 1000-second
 * command timeout. Any failure is wrapped in a general Exception, and callers dispose the context.
 */
using System;

namespace SolviTec.DataFactories
{
    public class ModelFactory
    {
        public static MSWEntities getMSWModel()
        {
            MSWEntities model = null;

            try
            {
                model = new MSWEntities(Preferences.connectionString);
                model.Database.CommandTimeout = 1000;
            }
            catch (Exception e)
            {
                throw new Exception("Nije moguće otvoriti vezu sa bazom podataka na serveru.", e);
            }

            return model;
        }
    }
}
