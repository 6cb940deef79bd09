using Microsoft.CSharp.RuntimeBinder;
using SincImendes.DTO;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Text;

namespace SincImendes.DAL
{
    public class FUNC_DAL
    {
        private DB_Util DB_Util;

        private string Dal_conexao;

        public List<CONFIG_DTO> cadastros;

        public FUNC_DAL()
        {
            DB_Util dB_Util = new DB_Util();
            System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();
            string value = ConfigurationManager.AppSettings["server"];
            string value2 = dB_Util.DecodeBase64(ConfigurationManager.AppSettings["user"]);
            string value3 = dB_Util.DecodeBase64(ConfigurationManager.AppSettings["pass"]);
            string value4 = ConfigurationManager.AppSettings["db"];
            string value5 = ConfigurationManager.AppSettings["port"];
            stringBuilder.AppendFormat("server={0}; user id={1}; password={2}; pooling=false; convert zero datetime=True; database={3}; port={4}", value, value2, value3, value4, value5);
            Dal_conexao = stringBuilder.ToString();
            CONFIG_DAL cONFIG_DAL = new CONFIG_DAL(Dal_conexao);
            if (cONFIG_DAL.Conexao_Aberta())
            {
                cadastros = cONFIG_DAL.select_config();

                if (cadastros.Count() > 0)
                {
                    Program.telap.Text = "Imendes - " + cadastros[0].EMPNOM;
                }
            }
            else
            {
                cadastros = new List<CONFIG_DTO>();
            }
        }

        public int impostos_produtos_imendes(int status = 0)
        {
            int val = 0;

            DB_Util = new DB_Util();
            List<IMPOSTOS_DTO_RET> list = new List<IMPOSTOS_DTO_RET>();
            List<IMPOSTOS_DTO_ENV.Produto> list2 = new List<IMPOSTOS_DTO_ENV.Produto>();
            IMPOSTOS_DTO_ENV iMPOSTOS_DTO_ENV = new IMPOSTOS_DTO_ENV();
            try
            {
                for (int i = 0; i < cadastros.Count(); i++)
                {
                    DB_Util = new DB_Util();
                    if (status == 0)
                    {
                        DB_Util.gravalog("Buscando Impostos - Selecionando produtos");
                    }
                    else
                    {
                        DB_Util.gravalog("Buscando Impostos Alterados - Selecionando produtos");
                    }

                    CONFIG_DAL cONFIG_DAL = new CONFIG_DAL(Dal_conexao);
                    CONFIG_DTO cONFIG_DTO = cONFIG_DAL.select_config()[i];
                    iMPOSTOS_DTO_ENV.cabecalho = new IMPOSTOS_DTO_ENV.Cabecalho();
                    iMPOSTOS_DTO_ENV.cabecalho.cnpj = cONFIG_DTO.EMPCNPJ.ToString();
                    iMPOSTOS_DTO_ENV.cabecalho.cnae = cONFIG_DTO.CNAE;
                    iMPOSTOS_DTO_ENV.cabecalho.crt = int.Parse(cONFIG_DTO.CRT);
                    iMPOSTOS_DTO_ENV.cabecalho.regimeEspecial = cONFIG_DTO.regexpimd;
                    iMPOSTOS_DTO_ENV.cabecalho.regimeTrib = cONFIG_DTO.regtribimd;
                    iMPOSTOS_DTO_ENV.cabecalho.contribuinte = int.Parse(cONFIG_DTO.contriimd);
                    List<string> list3 = new List<string>();
                    list3.Add("SP");
                    iMPOSTOS_DTO_ENV.uf = list3;
                    TSLIMENDES_DAL tSLIMENDES_DAL = new TSLIMENDES_DAL(Dal_conexao);
                    list2 = tSLIMENDES_DAL.listprod_req(status);
                    if (status == 0)
                    {
                        DB_Util.gravalog("Buscando Impostos - Produtos Selecionados: " + list2.Count().ToString() + " - Requisitando");
                        tabela_log("Buscando Impostos - Produtos Selecionados: " + list2.Count().ToString() + " - Requisitando");
                    }
                    else
                    {
                        DB_Util.gravalog("Buscando Impostos Alterados - Produtos Selecionados: " + list2.Count().ToString() + " - Requisitando");
                        tabela_log("Buscando Impostos Alterados - Produtos Selecionados: " + list2.Count().ToString() + " - Requisitando");
                    }

                    List<List<IMPOSTOS_DTO_ENV.Produto>> list4 = DB_Util.SplitList(list2, int.Parse(ConfigurationManager.AppSettings["limite"])).ToList();
                    for (int j = 0; j < list4.Count; j++)
                    {
                        iMPOSTOS_DTO_ENV.produto = list4[j];
                        IMENDES_DAL iMENDES_DAL = new IMENDES_DAL();
                        IMPOSTOS_DTO_RET iMPOSTOS_DTO_RET = iMENDES_DAL.IMP_PROD(cONFIG_DTO.IMDUSER.ToString(), cONFIG_DTO.IMDPASS, DB_Util.ConverteObjectParaJSon(iMPOSTOS_DTO_ENV));

                        if (iMPOSTOS_DTO_RET.cabecalho.mensagem != "OK")
                        {
                            if (status == 0)
                            {
                                DB_Util.gravalog("Buscando Impostos - " + iMPOSTOS_DTO_RET.cabecalho.mensagem);
                                tabela_log("Buscando Impostos - " + iMPOSTOS_DTO_RET.cabecalho.mensagem);
                            }
                            else
                            {
                                DB_Util.gravalog("Buscando Impostos Alterados - " + iMPOSTOS_DTO_RET.cabecalho.mensagem);
                                tabela_log("Buscando Impostos Alterados - " + iMPOSTOS_DTO_RET.cabecalho.mensagem);
                            }
                        }
                        else
                        {
                            val += iMPOSTOS_DTO_RET.grupo.Count();
                        }

                        list.Add(iMPOSTOS_DTO_RET);
                    }
                }

                TSLIMENDES_DAL tSLIMENDES_DAL2 = new TSLIMENDES_DAL(Dal_conexao);
                tSLIMENDES_DAL2.atu_impostos(list, list2);
            }
            catch (Exception ex)
            {
                DB_Util = new DB_Util();
                if (status == 0)
                {
                    DB_Util.gravalog("!Buscando Impostos - " + ex.Message);
                    tabela_log("!Buscando Impostos - " + ex.Message);
                }
                else
                {
                    DB_Util.gravalog("!Buscando Impostos Alterados - " + ex.Message);
                    tabela_log("!Buscando Impostos Alterados - " + ex.Message);
                }

                val = 0;
            }

            return val;
        }

        public HistRetorno_DTO historico_imendes()
        {
            HistRetorno_DTO result = new HistRetorno_DTO();
            HistEnvio_DTO histEnvio_DTO = new HistEnvio_DTO();
            IMENDES_DAL iMENDES_DAL = new IMENDES_DAL();
            try
            {
                for (int i = 0; i < cadastros.Count(); i++)
                {
                    CONFIG_DAL cONFIG_DAL = new CONFIG_DAL(Dal_conexao);
                    CONFIG_DTO cONFIG_DTO = cONFIG_DAL.select_config()[i];
                    histEnvio_DTO.dados = cONFIG_DTO.EMPCNPJ.ToString();
                    DB_Util = new DB_Util();
                    result = iMENDES_DAL.Consulta_Operacoes(cONFIG_DTO.IMDUSER.ToString(), cONFIG_DTO.IMDPASS, histEnvio_DTO.nomeServico, DB_Util.ConverteObjectParaJSon(histEnvio_DTO));
                    TSLIMENDES_DAL tSLIMENDES_DAL = new TSLIMENDES_DAL(Dal_conexao);
                    DB_Util.gravalog("Histórico - Pendentes Devolvidos:" + result.resumo.produtosPendentes_Devolvidos.ToString());
                    if (tSLIMENDES_DAL.atuliza_historico(result) > 0)
                    {
                        remove();
                    }
                }
            }
            catch (Exception ex)
            {
                DB_Util = new DB_Util();
                DB_Util.gravalog("!CONSULTA HISTORICO - " + ex.Message);
                tabela_log("!CONSULTA HISTORICO - " + ex.Message);
            }

            return result;
        }

        public List<AltRetorno_DTO> alterados_imendes()
        {
            List<AltRetorno_DTO> list = new List<AltRetorno_DTO>();
            AltRetorno_DTO altRetorno_DTO = new AltRetorno_DTO();
            AltEnvio_DTO altEnvio_DTO = new AltEnvio_DTO();
            DB_Util = new DB_Util();
            DB_Util.gravalog("Verificando alterações de Impostos");
            IMENDES_DAL iMENDES_DAL = new IMENDES_DAL();
            try
            {

                for (int i = 0; i < cadastros.Count(); i++)
                {
                    int num = 0;
                    CONFIG_DAL cONFIG_DAL = new CONFIG_DAL(Dal_conexao);
                    CONFIG_DTO cONFIG_DTO = cONFIG_DAL.select_config()[i];
                    altEnvio_DTO.CNPJ = cONFIG_DTO.EMPCNPJ.ToString();
                    altEnvio_DTO.UF = "SP";
                    if (altEnvio_DTO.LIMITE != "0")
                    {
                        do
                        {
                            altRetorno_DTO = iMENDES_DAL.Consulta_Operacoes(cONFIG_DTO.IMDUSER.ToString(), cONFIG_DTO.IMDPASS, altEnvio_DTO.nomeServico, DB_Util.ConverteObjectParaJSon(altEnvio_DTO));
                            list.Add(altRetorno_DTO);
                            if (altRetorno_DTO.cabecalho.mensagem != "OK")
                            {
                                DB_Util.gravalog(altRetorno_DTO.cabecalho.mensagem);
                            }
                        }
                        while (altRetorno_DTO.cabecalho.produtosRetornados == int.Parse(altEnvio_DTO.LIMITE));

                    }
                    else
                    {

                        altRetorno_DTO = iMENDES_DAL.Consulta_Operacoes(cONFIG_DTO.IMDUSER.ToString(), cONFIG_DTO.IMDPASS, altEnvio_DTO.nomeServico, DB_Util.ConverteObjectParaJSon(altEnvio_DTO));
                        list.Add(altRetorno_DTO);
                        if (altRetorno_DTO.cabecalho.mensagem != "OK")
                        {
                            DB_Util.gravalog(altRetorno_DTO.cabecalho.mensagem);
                            tabela_log("Alterações disponiveis  - " + altRetorno_DTO.cabecalho.mensagem);
                        }
                        else
                        {
                            num += altRetorno_DTO.cabecalho.produtosRetornados;
                        }
                    }

                    DB_Util.gravalog("Alterações disponiveis - " + num.ToString());
                    num = 0;
                    TSLIMENDES_DAL tSLIMENDES_DAL = new TSLIMENDES_DAL(Dal_conexao);
                    tSLIMENDES_DAL.atuliza_alt(list);
                }
            }
            catch (Exception ex)
            {
                DB_Util = new DB_Util();
                DB_Util.gravalog("!Alterados - " + ex.Message);
                tabela_log("!Alterados - " + ex.Message);
            }

            return list;
        }

        public int impostos_alterados_imendes()
        {
            return impostos_produtos_imendes(9);
        }

        public STATUS_DTO remove()
        {
            RETORNO rETORNO = new RETORNO();
            RDEVENV_DTO rDEVENV_DTO = new RDEVENV_DTO();
            IMENDES_DAL iMENDES_DAL = new IMENDES_DAL();
            try
            {
                for (int i = 0; i < cadastros.Count(); i++)
                {
                    CONFIG_DAL cONFIG_DAL = new CONFIG_DAL(Dal_conexao);
                    CONFIG_DTO cONFIG_DTO = cONFIG_DAL.select_config()[i];
                    rDEVENV_DTO.dados = new DadosDev_DTO();
                    rDEVENV_DTO.dados.cnpj = cONFIG_DTO.EMPCNPJ.ToString();
                    TSLIMENDES_DAL tSLIMENDES_DAL = new TSLIMENDES_DAL(Dal_conexao);
                    List<RDEV_Produto> lstprod = tSLIMENDES_DAL.listprod_remov();
                    DB_Util = new DB_Util();
                    DB_Util.gravalog("Removendo Devolvidos");
                    List<List<RDEV_Produto>> list = DB_Util.SplitList(lstprod, 100).ToList();
                    for (int j = 0; j < list.Count; j++)
                    {
                        rDEVENV_DTO.dados.produtos = list[j];
                        RDEVENV_JSON_DTO rDEVENV_JSON_DTO = new RDEVENV_JSON_DTO();
                        rDEVENV_JSON_DTO.dados = DB_Util.ConverteObjectParaJSon(rDEVENV_DTO.dados);
                        rETORNO = iMENDES_DAL.Consulta_Operacoes(cONFIG_DTO.IMDUSER.ToString(), cONFIG_DTO.IMDPASS, rDEVENV_DTO.nomeServico, DB_Util.ConverteObjectParaJSon(rDEVENV_JSON_DTO));
                        DB_Util.gravalog("Remove Devolvidos - " + rETORNO.ret.mensagem);
                    }
                }
            }
            catch (Exception ex)
            {
                DB_Util = new DB_Util();
                DB_Util.gravalog("!Remove Devolvidos - " + ex.Message);
                tabela_log("!Remove Devolvidos - " + ex.Message);
            }

            return rETORNO.ret;
        }
        public List<Devolvidos_DTO> lista_devolvidos()
        {
            TSLIMENDES_DAL tSLIMENDES_DAL = new TSLIMENDES_DAL(Dal_conexao);
            return tSLIMENDES_DAL.listprod_devolvidos();
        }

        public void atualiza_tslc003()
        {
            DB_Util = new DB_Util();
            DB_Util.gravalog("Atualizando impostos validados");
            TSLIMENDES_DAL tSLIMENDES_DAL = new TSLIMENDES_DAL(Dal_conexao);
            tSLIMENDES_DAL.atualiza_tslc003();
        }

        public string status()
        {
            IMENDES_DAL iMENDES_DAL = new IMENDES_DAL();
            string result = "";
            try
            {

                for (int i = 0; i < cadastros.Count(); i++)
                {
                    CONFIG_DAL cONFIG_DAL = new CONFIG_DAL(Dal_conexao);
                    CONFIG_DTO cONFIG_DTO = cONFIG_DAL.select_config()[i];
                    RETORNO rETORNO = iMENDES_DAL.Status_Cliente(cONFIG_DTO.IMDUSER.ToString(), cONFIG_DTO.IMDPASS, cONFIG_DTO.EMPCNPJ);
                    if (rETORNO.ret != null)
                    {
                        result = rETORNO.ret.mensagem;
                    }
                    else
                    {
                        result = rETORNO.ExceptionMessage;
                    }
                }
            }
            catch (Exception ex)
            {
                result = ex.Message;
            }

            return result;
        }
        public List<Produto_Desc> DESCPRO(string descricao)
        {

            List<Produto_Desc> list = new List<Produto_Desc>();

            DescRetorno_DTO descRetorno_DTO = new DescRetorno_DTO();
            DescEnvio_DTO descEnvio_DTO = new DescEnvio_DTO();
            DB_Util = new DB_Util();
            DB_Util.gravalog("Consultando Descrição de Produto");
            IMENDES_DAL iMENDES_DAL = new IMENDES_DAL();
            try
            {

                for (int i = 0; i < cadastros.Count(); i++)
                {
                    CONFIG_DAL cONFIG_DAL = new CONFIG_DAL(Dal_conexao);
                    CONFIG_DTO cONFIG_DTO = cONFIG_DAL.select_config()[i];
                    descEnvio_DTO.CNPJ = cONFIG_DTO.EMPCNPJ.ToString();
                    descEnvio_DTO.DESCRICAO = descricao;
                    descRetorno_DTO = iMENDES_DAL.Consulta_Operacoes(cONFIG_DTO.IMDUSER.ToString(), cONFIG_DTO.IMDPASS, descEnvio_DTO.nomeServico, DB_Util.ConverteObjectParaJSon(descEnvio_DTO));
                    list = descRetorno_DTO.produto;
                    DB_Util.gravalog(descRetorno_DTO.cabecalho.mensagem);
                }
            }
            catch (Exception ex)
            {
                DB_Util = new DB_Util();
                DB_Util.gravalog("!Descrição - " + ex.Message);
            }

            return list;
        }
        public int atualiza_config(CONFIG_DTO conf)
        {
            CONFIG_DAL cONFIG_DAL = new CONFIG_DAL(Dal_conexao);
            return cONFIG_DAL.atu_config(conf);
        }
        public int reset_status()
        {
            CONFIG_DAL cONFIG_DAL = new CONFIG_DAL(Dal_conexao);
            return cONFIG_DAL.reset_status();
        }
        public void simulador()
        {
            TSLIMENDES_DAL tSLIMENDES_DAL = new TSLIMENDES_DAL(Dal_conexao);

            try
            {


                for (int i = 0; i < cadastros.Count(); i++)
                {
                    CONFIG_DAL cONFIG_DAL = new CONFIG_DAL(Dal_conexao);
                    CONFIG_DTO cONFIG_DTO = cONFIG_DAL.select_config()[i];
                    tSLIMENDES_DAL.simulador(cONFIG_DTO);
                }
            }
            catch (Exception ex)
            {
                DB_Util = new DB_Util();
                DB_Util.gravalog("!Simulador - " + ex.Message);
            }
        }

        public void comparacao()
        {
            TSLIMENDES_DAL tSLIMENDES_DAL = new TSLIMENDES_DAL(Dal_conexao);
            List<COMPARACAO_DTO> list = tSLIMENDES_DAL.comparacao_imd();
            LisComp lisComp = new LisComp();
            lisComp.lista = list;
            lisComp.ShowDialog();
            if (lisComp.atualiza)
            {
                lisComp.Dispose();
                atualiza_tslc003();
            }
        }
        public void tabela_log(string log)
        {
            TSLIMENDES_DAL tSLIMENDES_DAL = new TSLIMENDES_DAL(Dal_conexao);
            tSLIMENDES_DAL.table_log(log);
        }

        public void tela_log(string log)
        {
            DB_Util = new DB_Util();
            DB_Util.gravalog(log);
        }
    }
}
